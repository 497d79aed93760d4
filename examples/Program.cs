// Ejemplo: hace la parte del cliente Delphi contra el servidor KNmExsal.
// Uso: Ejemplo.exe maquina instancia usuario clave
using System;
using System.Text;
using KNmExsalBD;

namespace Ejemplo
{
    /// <summary>
    /// Runs one round trip per call against the KNmExsal server: machine, instance, user and
    /// password come from the four arguments.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmExsal server = new KNmExsal();
            server.Set_Appserver(args[0], args[1]);
            object dataOut, ownerData = "";
            string error;
            // Log in first, because the in-memory Servidor rejects every other call on a session
            // that has no login. A return of 0 means the login was accepted.
            Console.WriteLine("ProgramLogin: " + server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) + " " + error);
            server.AsignaEmpresa(new object[] { "EMPRESA1" });
            int errores, recs;
            // The delta goes out as UTF-8 bytes. The server stores it as text in that provider's
            // records, so the read below returns it.
            server.AS_ApplyUpdates("Empleados", Encoding.UTF8.GetBytes("1;Ana"), -1, out errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
            object param = DBNull.Value;
            Console.WriteLine("AS_GetRecords: " + server.AS_GetRecords("Empleados", -1, out recs, 0, null, ref param, ref ownerData) + " (" + recs + " registros)");
            server.EjecutarSQL(new object[] { "SELECT * FROM Empleados", "" }, out dataOut, out error);
            // EjecutarSQL puts the result text in the first item of the object array.
            Console.WriteLine("EjecutarSQL: " + ((object[])dataOut)[0]);
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            server.Dispose();
        }
    }
}
