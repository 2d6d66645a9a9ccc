[InstallShield Silent]
Version=v7.00
File=Response File
[File Transfer]
OverwrittenReadOnly=NoToAll
[[[K3Guid]]-DlgOrder]
Dlg0=[[K3Guid]]-MessageBox-0
Count=2
Dlg1=[[K3Guid]]-SdFinish-0
[[[K3Guid]]-MessageBox-0]
Result=6
[[[K3Guid]]-SdFinish-0]
Result=1
bOpt1=0
bOpt2=0
