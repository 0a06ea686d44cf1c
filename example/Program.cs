// Hace la parte del programa cliente: dotnet run --project example -- HOST PORT USER
using System;
using KSoSalpeBD;

class Program
{
    static void Main(string[] args)
    {
        KSoSalpe servidor = new KSoSalpe();
        servidor.Set_Appserver(args[0], args[1]);
        Object datosSalida;
        String error;
        // A 0 here does not prove a session: the tests show ProgramLogin also returns 0 when
        // nothing listens at the address, with error naming it.
        Int32 resultado = servidor.ProgramLogin(new Object[] { args[2] }, out datosSalida, out error);
        Console.WriteLine("ProgramLogin: " + resultado + " " + error);
        if (resultado != 0)
        {
            return;
        }
        Console.WriteLine("Usuario: " + ((Object[])datosSalida)[0]);
        Int32 errores;
        Object ownerData = null;
        Object[] filas = { new Object[] { 1, "Ana" }, new Object[] { 2, "Luis" } };
        servidor.AS_ApplyUpdates("EMPLEADOS", filas, 0, out errores, ref ownerData);
        Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
        Int32 leidos;
        // Pass DBNull when there are no parameters. Count -1 asks for every row.
        Object parametros = DBNull.Value;
        Object registros = servidor.AS_GetRecords("EMPLEADOS", -1, out leidos, 0, null, ref parametros, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + leidos + " filas");
        foreach (Object[] fila in (Object[])registros)
        {
            Console.WriteLine("  " + String.Join(", ", fila));
        }
        Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
        servidor.Dispose();
    }
}
