using System;
using System.Net.Sockets;
using System.Runtime.InteropServices ;

[Guid("F9168C5E-CEB2-4faa-B6BF-329BF39FA1E4")]
internal interface IMyInterface
{
    void MyMethod();
}
