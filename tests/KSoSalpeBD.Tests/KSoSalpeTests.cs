using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoSalpeBD.Tests
{
    // Cada prueba usa KSoSalpe como el programa cliente, contra su propio servidor sustituto.
    public class KSoSalpeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own stub process and port.
        /// </summary>
        private readonly Servidor servidor = new Servidor();
        private readonly KSoSalpe bd = new KSoSalpe();
        /// <summary>
        /// This is shared by every provider call within one test.
        /// </summary>
        private Object ownerData;

        public KSoSalpeTests()
        {
            bd.Set_Appserver("localhost", servidor.Puerto);
        }

        public void Dispose()
        {
            servidor.Dispose();
        }

        private void Ingresar()
        {
            Object datos;
            String error;
            Assert.Equal(0, bd.ProgramLogin(new Object[] { "ana" }, out datos, out error));
        }

        private void Guardar()
        {
            Object[] filas = { new Object[] { 1, "Ana" }, new Object[] { 2, "Luis" } };
            Int32 errores;
            // The stub answers null, and the client hands it back as DBNull.
            Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("EMPLEADOS", filas, 0, out errores, ref ownerData));
            Assert.Equal(0, errores);
        }

        [Fact]
        public void DisposeClosesTheConnection()
        {
            Ingresar();
            bd.Dispose();
            Object salida;
            // After Dispose, calls fail with COMException instead of reconnecting.
            Assert.Throws<COMException>(() => bd.Generic(new Object[] { 1 }, out salida));
        }

        [Fact]
        public void ProgramLoginAcceptsRefusesAndReportsNoServer()
        {
            Object datos;
            String error;
            Assert.Equal(0, bd.ProgramLogin(new Object[] { "ana" }, out datos, out error));
            Assert.Equal(new Object[] { "ana" }, datos);
            // An empty user is refused with code 1 and the reason in error.
            Assert.Equal(1, bd.ProgramLogin(new Object[] { "" }, out datos, out error));
            Assert.Equal("Falta el usuario", error);

            // Nothing listens on port 1. ProgramLogin still returns 0 and puts the failing address
            // in error.
            KSoSalpe sinServidor = new KSoSalpe();
            sinServidor.Set_Appserver("127.0.0.1", "1");
            Assert.Equal(0, sinServidor.ProgramLogin(new Object[] { "ana" }, out datos, out error));
            Assert.Contains("net.tcp://127.0.0.1:1/", error);
        }

        [Fact]
        public void ApplyUpdatesTurnsANullAnswerIntoDBNull()
        {
            Ingresar();
            Guardar();
        }

        [Fact]
        public void GetRecordsSendsParamsAsAnArrayAndLimitsByCount()
        {
            Ingresar();
            Guardar();
            Int32 leidos;
            Object parametros = DBNull.Value;
            Object registros = bd.AS_GetRecords("EMPLEADOS", -1, out leidos, 0, null, ref parametros, ref ownerData);
            Assert.Equal(2, leidos);
            Assert.Equal(new Object[] { 2, "Luis" }, ((Object[])registros)[1]);
            // Params comes back as an empty string whether DBNull or "x" was passed.
            Assert.Equal("", parametros);
            parametros = "x";
            registros = bd.AS_GetRecords("EMPLEADOS", 1, out leidos, 0, "", ref parametros, ref ownerData);
            Assert.Equal(1, leidos);
            Assert.Single((Object[])registros);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void OtherProviderCalls()
        {
            Ingresar();
            Guardar();
            Assert.Equal("EMPLEADOS", bd.AS_GetProviderNames());
            Assert.Equal(2, bd.AS_GetParams("EMPLEADOS", ref ownerData));
            Assert.Equal("fila", bd.AS_RowRequest("EMPLEADOS", "fila", 0, ref ownerData));
            // The stub echoes Data, so DBNull arrives there as { "" }.
            Assert.Equal(new Object[] { "" }, bd.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Object parametros = null;
            bd.AS_Execute("EMPLEADOS", "DELETE", ref parametros, ref ownerData);
            Assert.Equal("DELETE", parametros);
        }

        [Fact]
        public void GenericSendsDBNullAsAnEmptyString()
        {
            Ingresar();
            Object salida;
            Assert.Equal(1, bd.Generic(DBNull.Value, out salida));
            Assert.Equal(new Object[] { "" }, salida);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            Ingresar();
            Assert.Equal(DateTime.Today, bd.BuscarFechaServidor().Date);
        }

        [Fact]
        public void CompanyProgramsAndSql()
        {
            Ingresar();
            bd.ActualizarSalidas("NOM");
            bd.AsignaEmpresa(new Object[] { "EMP1" });
            Object rutas;
            bd.BuscarPathProgramaArreglo(new Object[] { "NOM", "CON" }, "", "A", "ana", out rutas);
            Assert.Equal(new Object[] { "EMP1/NOM.exe", "EMP1/CON.exe" }, rutas);
            Assert.Equal(2, bd.GenerarRMT(new Object[] { "a", "b" }));
            Object salida;
            String error;
            Assert.Equal(0, bd.EjecutarSQL(new Object[] { "SELECT 1" }, out salida, out error));
            Assert.Equal(new Object[] { "SELECT 1" }, salida);
        }

        [Fact]
        public void ServerFaultBecomesCOMException()
        {
            Ingresar();
            Int32 leidos;
            Object parametros = DBNull.Value;
            COMException e = Assert.Throws<COMException>(() => bd.AS_GetRecords("NADA", -1, out leidos, 0, "", ref parametros, ref ownerData));
            // The fault text from the server becomes the exception message.
            Assert.Equal("Proveedor NADA no existe", e.Message);
        }

        [Fact]
        public void ReconnectsAndSignsInAgainAfterARestart()
        {
            Ingresar();
            // The new process has lost the session and the saved providers.
            servidor.Dispose();
            servidor.Iniciar();
            Object salida;
            // The first call after the restart fails and asks the user to sign in again.
            COMException e = Assert.Throws<COMException>(() => bd.Generic(new Object[] { 1 }, out salida));
            Assert.EndsWith("por favor ingrese nuevamente", e.Message);
            // This works without calling Ingresar, so the client has already signed in again on
            // its own.
            Guardar();
        }
    }
}
