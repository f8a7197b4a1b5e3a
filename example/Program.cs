// The desktop client's part: dotnet run --project example -- <host> <port> <user>
using System;
using KBpRevenBD;

KBpReven server = new KBpReven();
server.Set_Appserver(args[0], args[1]);
// A result of 0 means the login succeeded; any other code comes with its reason in error.
int code = server.ProgramLogin(new object[] { args[2] }, out object dataOut, out string error);
Console.WriteLine("ProgramLogin: " + code + " " + error);
if (code == 0)
{
    object parameters = DBNull.Value, ownerData = null;
    // parameters is passed by reference and the call can replace its value, so it must be a
    // variable.
    object records = server.AS_GetRecords("dspEmpleados", -1, out int recsOut, 0, "select * from empleados", ref parameters, ref ownerData);
    Console.WriteLine("AS_GetRecords: " + string.Join(", ", (object[])records));
    Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
}
server.Dispose();
