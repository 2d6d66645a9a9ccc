[InstallShield Silent]
Version=v7.00
File=Response File
[File Transfer]
OverwrittenReadOnly=NoToAll
[[[K3Guid]]-DlgOrder]
Dlg0=[[K3Guid]]-SdWelcome-0
Count=6
Dlg1=[[K3Guid]]-SdLicense2Rtf-0
Dlg2=[[K3Guid]]-SdRegisterUser-0
Dlg3=[[K3Guid]]-SdAskDestPath2-0
Dlg4=[[K3Guid]]-SdSetupTypeEx-0
Dlg5=[[K3Guid]]-SdFinish-0
[[[K3Guid]]-SdWelcome-0]
Result=1
[[[K3Guid]]-SdLicense2Rtf-0]
Result=1
[[[K3Guid]]-SdRegisterUser-0]
szName=[[CustomerName]]
szCompany=[[CompanyName]]
Result=1
[[[K3Guid]]-SdAskDestPath2-0]
szDir=[[SetupPath]]
Result=1
[[[K3Guid]]-SdSetupTypeEx-0]
Result=FULL
[[[K3Guid]]-SdFinish-0]
Result=1
bOpt1=0
bOpt2=0
