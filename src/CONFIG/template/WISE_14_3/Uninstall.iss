[InstallShield Silent]
Version=v7.00
File=Response File
[File Transfer]
OverwrittenReadOnly=NoToAll
[{AB5CE46F-E16E-4BFC-933D-C30164F869F9}-DlgOrder]
Dlg0={AB5CE46F-E16E-4BFC-933D-C30164F869F9}-MessageBox-0
Count=2
Dlg1={AB5CE46F-E16E-4BFC-933D-C30164F869F9}-SdFinish-0
[{AB5CE46F-E16E-4BFC-933D-C30164F869F9}-MessageBox-0]
Result=6
[{AB5CE46F-E16E-4BFC-933D-C30164F869F9}-SdFinish-0]
Result=1
bOpt1=0
bOpt2=0
