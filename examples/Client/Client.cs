// The COM caller's part, done with `new` since there is no COM here:
// Client.exe <address> <service> <user> <password>
using System;
using KPnRdemaBD;

namespace Client
{
    public static class Client
    {
        public static void Main(string[] args)
        {
            // Dispose closes the client's channel, so calls made after this block throw
            // COMException.
            using (KPnRdema server = new KPnRdema())
            {
                // This must come first, since calls made before it throw COMException. args[0] is
                // the base address and args[1] the service name; the tests pass a base address
                // ending in '/'.
                server.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                // A code other than 0 means the login was refused, with the reason in error. A 0
                // can still come back with exception text in error when the host is down.
                int code = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
                if (code != 0)
                {
                    Console.WriteLine("ProgramLogin: " + code + " " + error);
                    return;
                }
                Console.WriteLine("ProgramLogin: " + code + " " + string.Join(" ", (object[])dataOut));

                // The company is kept in this client's server session, and the EjecutarSQL below
                // runs in that session.
                server.AsignaEmpresa(new object[] { "EMPRESA1" });
                code = server.EjecutarSQL(new object[] { "SELECT * FROM EMPLEADOS" }, out dataOut, out error);
                Console.WriteLine("EjecutarSQL: " + code + " " + string.Join(" | ", (object[])dataOut));

                int errorCount, recsOut;
                // param starts as DBNull.Value and comes back as the empty string.
                object ownerData = null, param = DBNull.Value;
                server.AS_ApplyUpdates("EMPLEADOS", new object[] { "Ana", "Luis" }, 0, out errorCount, ref ownerData);
                // A Count of -1 asks for every row. recsOut receives how many rows were returned.
                object rows = server.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref param, ref ownerData);
                Console.WriteLine("AS_GetRecords: " + recsOut + " " + string.Join(", ", (object[])rows));

                Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            }
        }
    }
}
