// The COM client's part: dotnet run --project example -- SERVER PORT USER [VALUES...]
using System;
using System.Linq;
using KBpModalBD;

var modal = new KBpModal();
modal.Set_Appserver(args[0], args[1]);
int code = modal.ProgramLogin(new object[] { args[2] }, out _, out string error);
Console.WriteLine($"ProgramLogin: {code} {error}");
if (code == 0)
{
    Console.WriteLine($"BuscarFechaServidor: {modal.BuscarFechaServidor()}");
    int count = modal.Generic(args.Skip(3).ToArray<object>(), out object dataOut);
    Console.WriteLine($"Generic: {count} {string.Join(", ", (object[])dataOut)}");
}
modal.Dispose();
