// Does the Delphi MIDAS client's part: creates the bridge, logs in, saves one row and reads it back.
// Usage: dotnet run --project examples/Client -- HOST PORT USER PASSWORD PROVIDER VALUE...
using System;
using AppServerBridge;

namespace Client
{
    static class Program
    {
        static int Main(string[] args)
        {
            AppServerComBridge bridge = new AppServerComBridge();
            bridge.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            if (bridge.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }

            // The arguments after the first five (HOST PORT USER PASSWORD PROVIDER) form one row.
            // For example, "h 9000 u p Ciudades 1 Cali" gives the row {"1", "Cali"}. Exactly five
            // arguments give an empty row.
            object[] fila = new object[args.Length - 5];
            Array.Copy(args, 5, fila, 0, fila.Length);
            int errores, registros;
            object ownerData = null, parametros = DBNull.Value;
            // Delta is an outer array of rows, here holding just this one row.
            bridge.AS_ApplyUpdates(args[4], new object[] { fila }, 0, out errores, ref ownerData);

            foreach (object[] registro in (object[])bridge.AS_GetRecords(args[4], -1, out registros, 0, null, ref parametros, ref ownerData))
                Console.WriteLine(string.Join(" ", registro));

            Console.WriteLine("Fecha del servidor: " + bridge.BuscarFechaServidor());
            bridge.Dispose();
            return 0;
        }
    }
}
