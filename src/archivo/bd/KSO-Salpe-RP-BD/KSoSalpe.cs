/*
 * Exposes a COM object that forwards each call, from both the Midas IAppServer methods and its own
 * interface, to a session-based WCF service channel held in com. It converts loosely typed COM
 * arguments (DBNull, single values) into the object arrays the service contract expects, and turns
 * failures into COMException. Set_Appserver must run first to build the channel, and ProgramLogin
 * should follow so that its input is kept for reconnection. After a communication failure or
 * timeout, several methods call InicializaServer, which rebuilds the channel from the stored
 * server and port, replays the stored login, and then retries the call once. Dispose closes or
 * aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KSoSalpeBD.ServiceReference;

namespace KSoSalpeBD
{
    /// <summary>
    /// COM-facing contract that clients use for the non-Midas operations; each member has a
    /// matching operation on IKSoSalpeWCF that receives typed object arrays.
    /// </summary>
    [ComVisible(true), Guid("8F068732-7FE0-4AB8-9AC8-25610D3E3B63")]
    public interface IKSoSalpe
    {
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Returns the service's login code; InicializaServer treats 1 as a rejected login, while
        /// communication failures and timeouts come back as 0 instead of an exception.
        /// </summary>
        Int32 ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        Int32 Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg); // nuevo
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT); // nuevo
        Int32 GenerarRMT(Object pDataIN); //nuevo
        void AsignaEmpresa(Object pDataIN);
        Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual exposes both this class's members and its interfaces to late-bound and early-bound
    /// COM clients under the given ProgId.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KSoSalpeBD.KSoSalpe"), Guid("C6070F43-AB95-4F0A-A436-1B46D99CB972")]
    public class KSoSalpe : IKSoSalpe, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, and it is replaced on every reconnection; calling a
        /// forwarding method before then raises a NullReferenceException, which most methods wrap
        /// in a COMException.
        /// </summary>
        private IKSoSalpeWCF com;

        /// <summary>
        /// Holds the last ProgramLogin input so InicializaServer can replay the same login on a
        /// fresh channel; g_data_out and g_Txterror only receive the results of that replay.
        /// </summary>
        private Object g_data_in;
        private Object g_data_out;
        private String g_Txterror;
        private String g_servidor;
        private String g_puerto;

        /// <summary>
        /// Sent in place of the underlying exception text when a non-retrying method hits a timeout
        /// or communication failure, prefixed by the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Null results are mapped to DBNull.Value so COM callers receive a database-null Variant;
        /// timeouts and communication failures trigger one reconnect-and-retry.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        {
            object resultado;
            try
            {
                resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so it must stay caught
                // first; otherwise an error reported by the service would cause a reconnect and a
                // second attempt at the same update.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // This retry runs outside the try, so a second failure reaches the caller as the
                // raw WCF exception rather than a COMException.
                object reintento = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (reintento == null)
                {
                    return DBNull.Value;
                }
                return reintento;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object reintento = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (reintento == null)
                {
                    return DBNull.Value;
                }
                return reintento;
            }
            catch (Exception e)
            {
                // Type name and message are joined without a separator, so the text reads like
                // "System.InvalidCastException" followed directly by the message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref Object Params, ref Object OwnerData)
        {
            // The service receives an empty string rather than null when the caller passes no
            // command text.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull parameter becomes "" and is then wrapped below, so the service sees a
            // one-element array holding an empty string.
            if (Params is DBNull) { Params = ""; }
            object[] va;
            // An existing object array passes through unchanged; any other single value, for
            // example the string "abc", is wrapped as a one-element array { "abc" }.
            if (Params is object[] && !(Params is DBNull)) //cast to object[]
            {
                va = (object[])Params;
            }
            else  //change to object[1]
            {
                va = new object[1];
                va[0] = Params;
            }
            try
            {
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                // Whatever the service returns through va is not copied back; the caller's Params
                // always comes back as an empty string after a successful call.
                Params = "";
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Object reintento = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                Params = "";
                return reintento;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Object reintento = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref va, ref OwnerData);
                Params = "";
                return reintento;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Only DBNull is substituted with { "" }; any other non-array value fails the cast before
        /// the try and reaches the caller as an InvalidCastException instead of a COMException.
        /// </summary>
        public Object AS_DataRequest(string ProviderName, Object Data)
        {
            object[] datosEntrada;
            if (!(Data is DBNull))
            {
                datosEntrada = (object[])Data;
            }
            else
            {
                datosEntrada = new object[1];
                datosEntrada[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, datosEntrada);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Only communication failures are retried here; timeouts are reported through the
                // fixed inactivity message below.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, datosEntrada);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Follows the same pattern as AS_DataRequest: one reconnect-and-retry on communication
        /// failure, and the fixed inactivity message on timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// OwnerData passes by reference to the service, so any value the service sets is returned
        /// to the COM caller.
        /// </summary>
        public Object AS_GetParams(string ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Row is forwarded as-is, without the DBNull or array conversion that the other request
        /// methods apply.
        /// </summary>
        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        /// <summary>
        /// Unlike the other AS_ methods, a communication failure is not retried; its message is
        /// passed straight to the caller.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        //
        //PROGRAMA LOGIN
        //
        public Int32 ProgramLogin(object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so g_data_in is updated even when this
                // login then fails.
                g_data_in = p_data_in;
                object[] datosEntrada = (object[])p_data_in;
                Object[] datosSalida;
                // Data comes back through a local array because the service's out parameter is
                // typed object[] while the COM signature uses object.
                Int32 resultado = com.ProgramLogin(datosEntrada, out datosSalida, out p_txtError);
                p_data_out = datosSalida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // Connection problems are reported through the return value: 0, a boxed 0 in
                // p_data_out and the exception text in p_txtError, so InicializaServer does not
                // throw on them.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public Int32 Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] datosEntrada;
            // DBNull input is sent as { "" }; any other value is cast outside the try, so a
            // non-array escapes as an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                datosEntrada = new Object[1];
                datosEntrada[0] = "";
            }
            else
            {
                datosEntrada = (Object[])pDataIN;
            }
            try
            {
                Object[] datosSalida;
                Int32 resultado = com.Generic(datosEntrada, out datosSalida);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // There is no reconnection here; both connection failures and timeouts surface as
                // the inactivity message.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        //
        //NUEVO
        //
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time as given by the service, not the local clock.
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // These methods separate the type name from the message with two spaces, unlike
                // the AS_ methods.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        //
        //ANTES DE HACER LA TRANSFERENCIA ACTUALIZA LA CANTIDAD DE SALIDAS
        //
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged; the service's result is only observable
                // through exceptions.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma,String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT) //Busca el path de los programas
        {
            try
            {
                // The cast is inside the try here, so a non-array argument becomes a COMException
                // through the general catch.
                Object[] programas = (Object[])pArrPrograma;
                Object[] datosSalida;
                com.BuscarPathProgramaArreglo(programas, pStParams, pStTipUsua, pStCodUsua, out datosSalida);
                pDataOUT = datosSalida;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public Int32 GenerarRMT(Object pDataIN)
        {
            try
            {
                // Null input is not substituted as it is in Generic; the array is forwarded
                // exactly as cast.
                Object[] datosEntrada = (Object[])pDataIN;
                return com.GenerarRMT(datosEntrada);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same cast-then-forward pattern as GenerarRMT, with no return value from the
                // service.
                Object[] datosEntrada = (Object[])pDataIN;
                com.AsignaEmpresa(datosEntrada);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        //
        //NUEVO
        //
        public Int32 EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                // pStError is filled by the service call itself; this method never writes it on
                // the success path.
                Object[] datosEntrada = (Object[])pDataIN;
                Object[] datosSalida;
                Int32 resultado = com.EjecutarSQL(datosEntrada, out datosSalida, out pStError);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and runs the same statement again once; the input is cast again
                // because the array from the try block is out of scope here.
                InicializaServer();
                Object[] datosEntrada = (Object[])pDataIN;
                Object[] datosSalida;
                Int32 resultado = com.EjecutarSQL(datosEntrada, out datosSalida, out pStError);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (TimeoutException)
            {
                // Timeouts are retried the same way; a failure during the retry propagates
                // unwrapped.
                InicializaServer();
                Object[] datosEntrada = (Object[])pDataIN;
                Object[] datosSalida;
                Int32 resultado = com.EjecutarSQL(datosEntrada, out datosSalida, out pStError);
                pDataOUT = datosSalida;
                return resultado;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }  
        }

        /// <summary>
        /// Rebuilds the channel and replays the stored login; login code 1 throws with the
        /// service's error text, while a login lost to connection trouble returns 0 and lets the
        /// caller's retry proceed.
        /// </summary>
        private void InicializaServer()
        {
            // Uses the values recorded by the last Set_Appserver call, so reconnection targets the
            // same server and port.
            Set_Appserver(this.g_servidor, this.g_puerto);
            if (ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        /// <summary>
        /// Records server and port for later reconnection, then replaces com with a new channel
        /// from ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_servidor = valueA;
            this.g_puerto = valueB;
            this.com = new ServiceWrapper<IKSoSalpeWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Releases the WCF channel when the COM object is disposed; nothing happens if
        /// Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // A faulted WCF channel throws if Close is called, so it is aborted instead; a
                // healthy one is closed gracefully.
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }

    }
}
