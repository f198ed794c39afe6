/*
 * Exposes a WCF application-server service to COM clients. Each public method forwards its
 * arguments to the channel in com, turns variant-typed COM arguments into the object[] the service
 * contract expects, and rethrows service errors as COMException. Set_Appserver must run first,
 * because it records host and port and builds the channel; ProgramLogin then records the login
 * input. InicializaServer uses those stored values to rebuild the channel and log in again. Some
 * methods do this once and retry after a communication failure or timeout, others only after a
 * communication failure; ProgramLogin and Procesar return 0 with the error text, and the rest
 * rethrow as COMException.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace AppServerBridge
{
    /// <summary>
    /// AutoDual generates a dual class interface, so COM clients can bind late by name or early
    /// through the vtable. The GUID and ProgId are the identity under which COM registers and
    /// creates this class.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("928A4166-C142-4CF4-BFED-BCE6A93F1FB0")]
    [ProgId("KNmIcnfcBD.KNmIcnfc")]
    public class AppServerComBridge : IAppServerComBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service; it is null until Set_Appserver runs and is replaced on every
        /// reconnect.
        /// </summary>
        ServiceReference.IAppServerService com;
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can replay the same login
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Output of a replayed login; InicializaServer writes it and nothing in this class reads
        /// it.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text of a replayed login, used as the COMException message when that login returns
        /// 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused when InicializaServer rebuilds
        /// the channel.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Fixed text that replaces the exception message for timeouts and, in some methods,
        /// communication failures; it is appended to the exception type name.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No channel
        /// exists yet, so a service call made before Set_Appserver finds com null and fails through
        /// the generic handler as a COMException.
        /// </summary>
        public AppServerComBridge()
        {
            
        }

        /// <summary>
        /// Reconnects by rebuilding the channel from the stored host and port and repeating the
        /// last login input. A login state of 1 aborts with the server's error text. ProgramLogin
        /// returns 0 on a communication failure or timeout, so that case does not throw here, and
        /// the caller's retry meets the broken channel itself.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            int loginStateLogin = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (loginStateLogin == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #region IAppServer Members

        //* ****************************************************************** */
        //                  IAPPSERVER
        //* ****************************************************************** */

        public object AS_ApplyUpdates(string ProviderName, object Delta,
            int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so it must be caught first: a
            // fault reported by the service is rethrown without reconnecting, and only transport
            // failures reach the retry handlers.
            try
            {
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so the COM caller gets a null variant
                // instead of an empty one.
                return obj == null ? DBNull.Value : obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs once inside the catch block, so an exception from the reconnect
                // or from the second call is not handled by the sibling catches and reaches the
                // COM caller as it is.
                InicializaServer(); //Reconecta 
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (TimeoutException)
            {
                InicializaServer(); //Reconecta 
                object obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors,
                    out ErrorCount, ref OwnerData);
                return obj == null ? DBNull.Value : obj;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with its full type name put directly in front of
                // the message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
            int Options, string CommandText, ref object Params,
            ref object OwnerData)
        {
            // The service gets an empty string instead of null when no command text is given.
            if (CommandText == null)
                CommandText = "";

            // Params is brought to the object[] the contract needs: DBNull becomes {""}, a
            // non-array value such as 5 becomes {5}, and an existing object[] is passed through
            // unchanged.
            if (Params is DBNull)
                Params = "";

            object[] aux;

            if (Params is object[] && (!(Params is DBNull)))
                aux = (Object[])Params;
            else
            { aux = new object[1]; aux[0] = Params; }

            try
            {
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref aux, ref OwnerData);
                // Params is reset to an empty string after the call, so the array the service
                // hands back through aux never reaches the caller.
                Params = "";
                return obj;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry as in AS_ApplyUpdates, sending the parameters already prepared
                // in aux.
                InicializaServer(); //Reconecta 
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref aux, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (TimeoutException)
            {
                InicializaServer(); //Reconecta 
                object obj = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                    Options, CommandText, ref aux, ref OwnerData);
                Params = "";
                return obj;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // Data must be DBNull or an object[]. The cast runs before the try, so any other type
            // raises InvalidCastException straight to the caller instead of a COMException.
            object[] aux;

            if (!(Data is DBNull))
                aux = (Object[])Data;
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                aux = new object[1]; aux[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, aux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer(); //Reconecta 
                return com.AS_DataRequest(ProviderName, aux);
            }
            catch (TimeoutException ex)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here is not retried; the
                // caller gets the type name followed by the fixed inactivity text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the provider list unchanged. It retries once after a communication failure but
        /// not after a timeout, like AS_DataRequest.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer(); //Reconecta 
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is a ref argument, so the value the service returns for it goes back to the
        /// COM caller. The retry policy is the same as in AS_DataRequest.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer(); //Reconecta 
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as a plain object, with no array conversion; the retry policy matches
        /// AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row,
            int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Execute a command 
        /// </summary>
        /// <param name="ProviderName">Provider Name</param>
        /// <param name="CommandText">Command</param>
        /// <param name="Params">Params SQL</param>
        /// <param name="OwnerData">OwnerData</param>
        public void AS_Execute(string ProviderName,
            string CommandText,
            ref object Params,
            ref object OwnerData)
        {
            // Nothing here is retried. A communication failure is rethrown with its own message
            // instead of the fixed inactivity text.
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region Login

        //******************************************** 
        //  PROGRAM LOGIN 
        //******************************************** 

        public int ProgramLogin(object p_data_in,
                                        out object p_data_out,
                                        out string p_txtError)
        {
            try
            {
                // The input is stored before the cast, so a later InicializaServer repeats this
                // login. p_data_in must be an object[] or null, or the cast fails into the generic
                // handler.
                g_data_in = p_data_in;
                object[] g_data_in_aux = (object[])p_data_in;

                object[] p_data_out_aux;

                // The service decides the login state; InicializaServer treats 1 as a failed
                // login.
                int LoginState = com.ProgramLogin(g_data_in_aux, out p_data_out_aux,
                    out p_txtError);

                p_data_out = p_data_out_aux;

                return LoginState;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures do not throw: the caller gets 0, an output of 0 and the
                // exception message as error text. This is why a reconnect through
                // InicializaServer carries on past this case.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        #endregion

        #region IAppServerComBridge Members

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] vgDataIN;

            // DBNull input becomes {""}. Any other value must be an object[], and that cast runs
            // outside the try, so a mismatch escapes as a raw InvalidCastException.
            if (pDataIN is DBNull)
            {
                vgDataIN = new object[1];
                vgDataIN[0] = "";
            }
            else
                vgDataIN = (object[])pDataIN;

            try
            {
                object[] pDataOUT_aux;

                int retval = com.Generic(vgDataIN, out pDataOUT_aux);

                pDataOUT = pDataOUT_aux;

                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // There is no retry here: both communication failures and timeouts become the type
                // name followed by the fixed text.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. This method and the ones after it up to EjecutarSQL
        /// never retry, and they separate type name and text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Forwards the program code and returns nothing; errors follow the no-retry
                // pattern of BuscarFechaServidor.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]. The cast sits inside the try, so a mismatch
                // surfaces as a COMException that starts with the InvalidCastException type name.
                object[] pArrPrograma_aux = (object[])pArrPrograma;
                object[] pDataOUT_aux;

                com.BuscarPathProgramaArreglo(pArrPrograma_aux, pStParams, pStTipUsua,
                    pStCodUsua, out pDataOUT_aux);

                pDataOUT = pDataOUT_aux;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule as BuscarPathProgramaArreglo; the service's integer result is
                // returned as it is.
                object[] pDataIN_aux = (object[])pDataIN;

                return com.GenerarRMT(pDataIN_aux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast rule; the call has no result and no retry.
                object[] pDataIN_aux = (object[])pDataIN;

                com.AsignaEmpresa(pDataIN_aux);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataIN_aux = (object[])pDataIN;
                object[] pDataOUT_aux;
                // pStError is set directly by the service call when it succeeds.
                int retval = com.EjecutarSQL(pDataIN_aux, out pDataOUT_aux, out pStError);

                pDataOUT = pDataOUT_aux;

                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Retries once after either a communication failure or a timeout: it reconnects,
                // casts pDataIN again and repeats the whole call.
                InicializaServer(); //Reconecta 
                object[] pDataIN_aux = (object[])pDataIN;
                object[] pDataOUT_aux;
                int retval = com.EjecutarSQL(pDataIN_aux, out pDataOUT_aux, out pStError);

                pDataOUT = pDataOUT_aux;

                return retval;
            }
            catch (TimeoutException)
            {
                InicializaServer(); //Reconecta 
                object[] pDataIN_aux = (object[])pDataIN;
                object[] pDataOUT_aux;
                int retval = com.EjecutarSQL(pDataIN_aux, out pDataOUT_aux, out pStError);

                pDataOUT = pDataOUT_aux;

                return retval;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataIn_aux = (object[])pDataIn;
                object[] pDataOut_aux;

                // The result code and pStError come straight from the service.
                int retval = com.Procesar(pDataIn_aux, out pDataOut_aux, out pStError);

                pDataOut = pDataOut_aux;

                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // As in ProgramLogin, transport failures and timeouts are neither retried nor
                // thrown: the result is 0, the output is 0 and the exception message goes in
                // pStError.
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                pDataOut = 0;
                pStError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] pDataIn_aux = (object[])pDataIn;
                object[] pDataOut_aux;

                int retval = com.Progreso(pDataIn_aux, out pDataOut_aux, out pStError);

                pDataOut = pDataOut_aux;

                return retval;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a communication failure or timeout as in EjecutarSQL.
                InicializaServer(); //Reconecta 
                object[] pDataIn_aux = (object[])pDataIn;
                object[] pDataOut_aux;

                int retval = com.Progreso(pDataIn_aux, out pDataOut_aux, out pStError);
                pDataOut = pDataOut_aux;
                return retval;
            }
            catch (TimeoutException)
            {
                InicializaServer(); //Reconecta 
                object[] pDataIn_aux = (object[])pDataIn;
                object[] pDataOut_aux;

                int retval = com.Progreso(pDataIn_aux, out pDataOut_aux, out pStError);
                pDataOut = pDataOut_aux;
                return retval;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Records host and port before it creates the channel, so InicializaServer can rebuild it
        /// for the same endpoint.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            com = new ServiceWrapper<ServiceReference.IAppServerService>(host, port).Channel;
        }
        private void OnChannelFaulted(Object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        /// <summary>
        /// Close on a faulted channel throws, so a faulted channel is aborted instead. A null com
        /// means Set_Appserver never ran, and there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                    return;
                }

                ((IClientChannel)com).Close();
            }
        }

        #endregion
    }
}
