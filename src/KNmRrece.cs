/*
 * Exposes to COM a server object that implements the Midas IAppServer calls and a set of specific
 * operations, each forwarded to a WCF proxy held in com. Set_Appserver must run first, since it
 * builds the proxy and records its two endpoint values; ProgramLogin then records the login data.
 * When a forwarded call fails with a communication or timeout error, some methods call
 * InicializaServer, which rebuilds the channel from those stored values, repeats the login, and
 * retries the call once. Other failures are rethrown as COMException so the text reaches COM
 * callers.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KNmRreceBD
{
    /// <summary>
    /// AutoDual publishes the public members, including the IAppServer methods, as a dual class
    /// interface under the fixed CLSID and ProgId, so both late and early bound COM clients can
    /// call them.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BB3C3C13-16E0-4A4D-AB0E-28C7B5E57201")]
    [ProgId("KNmRreceBD.KNmRrece")]
    public class KNmRrece : IKNmRrece, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text appended after the exception type name when a timeout, or in some methods a
        /// communication failure, is reported instead of retried.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KNmRrece()
        {
        }
        /// <summary>
        /// Proxy for the sessionful service contract; null until Set_Appserver runs, so a
        /// forwarding method called earlier throws a NullReferenceException inside its try, which
        /// the general catch turns into a COMException.
        /// </summary>
        ServiceReference.IAppServerService com;
        /// <summary>
        /// Login input kept by ProgramLogin so InicializaServer can send the same login again on a
        /// new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Only receives the outputs of the relogin; g_Txterror becomes the text of the
        /// COMException raised when the relogin returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values recorded by Set_Appserver and passed back to it by InicializaServer.
        /// </summary>
        string g_valueA;
        string g_valueB;
        //inicializa server
        #region "Private"
        void InicializaServer()
        {
            // Set_Appserver closes or aborts the current channel and builds a new one, so the
            // repeated login runs on a fresh session.
            Set_Appserver(g_valueA, g_valueB);
            // A result of 1 becomes a COMException with the login's error text; any other result,
            // including the 0 that ProgramLogin returns when the relogin itself hits a
            // communication or timeout error, lets the caller go on to its retry.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1) throw new COMException(g_Txterror);
        }
        #endregion
        #region "Interface Midas"
        /// <summary>
        /// Sends a Delta of changes to the named provider; a null result is replaced with
        /// DBNull.Value so COM receives a null variant rather than a null reference.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object returnValue;
            // Catch order matters: FaultException derives from CommunicationException, so listing
            // it first keeps faults sent by the service from triggering the reconnect below.
            try
            {
                returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) return DBNull.Value;
                return returnValue;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The retry runs once inside the handler, so a second failure, or a COMException
                // from a failed relogin, propagates as is and is not caught by the handlers below.
                this.InicializaServer(); returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) return DBNull.Value;
                return returnValue;
            }
            catch (System.TimeoutException)
            {
                // Timeouts get the same single reconnect and retry here, unlike AS_DataRequest,
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest, which report them with
                // Message.
                this.InicializaServer(); returnValue = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (returnValue == null) return DBNull.Value;
                return returnValue;
            }
            catch (Exception ex)
            {
                // Any other error is reported as its type name followed directly by its message,
                // with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Fetches records from a provider, turning the COM arguments into the object[] the
        /// contract requires. Example: a DBNull Params becomes "" and is sent as {""}; Params 5 is
        /// sent as {5}; an object[] is sent unchanged. A null CommandText is sent as "".
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            if (Params is DBNull) Params = "";
            object[] ParamsAux;
            if (Params is object[] && !(Params is DBNull))
            {
                ParamsAux = (object[])Params;
            }
            else
            {
                ParamsAux = new object[1];
                ParamsAux[0] = Params;
            }
            object returnValue;
            try
            {
                returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                // After each successful call, including a retried one, the caller's Params is set
                // to ""; anything the service wrote into ParamsAux is not passed back.
                Params = "";
                return returnValue;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // ParamsAux is sent again as built above, and OwnerData as the first attempt left
                // it.
                this.InicializaServer(); returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer(); returnValue = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamsAux, ref OwnerData);
                Params = "";
                return returnValue;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Sends a custom request to a provider. DBNull is sent as {""}; any other Data must be an
        /// object[], and because the cast runs before the try, a wrong type surfaces as
        /// InvalidCastException, not a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] DataAux;
            if (!(Data is DBNull))
            {
                DataAux = (Object[])Data;
            }
            else
            {
                DataAux = new object[1];
                DataAux[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, DataAux);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only communication errors reconnect and retry here; a timeout is reported as its
                // type name followed by Message.
                this.InicializaServer(); return com.AS_DataRequest(ProviderName, DataAux);
            }
            catch (System.TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns the provider names, with one reconnect and retry on a communication error and no
        /// retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer(); return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Returns a provider's parameters; OwnerData passes straight through by reference, with
        /// the same single retry on communication errors.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer(); return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Forwards a row request with the same error handling as AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                this.InicializaServer(); return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Runs a command on a provider with no reconnect at all: communication errors are reported
        /// with their own message, timeouts with Message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.Message);
            }
            catch (System.TimeoutException timeEx)
            {
                throw new COMException(timeEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion
        #region "Especificos"
        /// <summary>
        /// Records p_data_in before calling the service, so InicializaServer can repeat it even if
        /// this call fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                int resultado;
                // The cast is inside the try, so input that is not an object[] comes back as a
                // COMException carrying the cast's message.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                resultado = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return resultado;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                // Communication and timeout errors are not raised: the method returns 0, sets
                // p_data_out to the boxed integer 0 and passes the error text out. No reconnect
                // happens here; InicializaServer calls this method, so a reconnect from here would
                // re-enter it.
                p_data_out = 0; p_txtError = ceEx.Message;
                return 0;
            }
            catch (System.TimeoutException toEx)
            {
                p_data_out = 0; p_txtError = toEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }
        /// <summary>
        /// Forwards a general request. DBNull input is sent as {""}; any other input must be an
        /// object[] and is cast before the try, so a wrong type escapes as InvalidCastException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIN;
            if (pDataIN is DBNull)
            {
                dataIN = new object[1];
                dataIN[0] = "";
            }
            else
            {
                dataIN = (object[])pDataIN;
            }
            try
            {
                int resultado;
                object[] dataOUT;
                resultado = com.Generic(dataIN, out dataOUT);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                // Neither communication errors nor timeouts reconnect here; both are reported as
                // the type name followed by Message.
                throw new COMException(ceEx.GetType().FullName + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// This method and ActualizarSalidas, BuscarPathProgramaArreglo, GenerarRMT and
        /// AsignaEmpresa share one pattern: no reconnect, and errors reported as the type name, two
        /// spaces, then Message or the error's own message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Forwards the program code as is; this method has no return value or output.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast is inside the try, so a pArrPrograma that is not an array surfaces
                // as a COMException naming InvalidCastException.
                object[] dataIN = (object[])pArrPrograma;
                object[] dataOUT;
                com.BuscarPathProgramaArreglo(dataIN, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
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
                // As in BuscarPathProgramaArreglo, input that is not an array becomes a
                // COMException rather than an InvalidCastException.
                object[] dataIN = (object[])pDataIN;
                return com.GenerarRMT(dataIN);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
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
                // Same cast rule as GenerarRMT; the service's reply is void, so success is only
                // the absence of an exception.
                object[] dataIN = (object[])pDataIN;
                com.AsignaEmpresa(dataIN);
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException ceEx)
            {
                throw new COMException(ceEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException toEx)
            {
                throw new COMException(toEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Executes SQL through the service and, unlike the other specific operations, reconnects
        /// and retries once on a communication or timeout error.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int resultado = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (System.ServiceModel.FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After the relogin, pDataIN is cast again and the call repeated; pDataOUT and
                // pStError come from this second call, and a second failure escapes unwrapped.
                this.InicializaServer();
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int resultado = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (System.TimeoutException)
            {
                this.InicializaServer();
                object[] dataIN = (object[])pDataIN;
                object[] dataOUT;
                int resultado = com.EjecutarSQL(dataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return resultado;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        #endregion
        #region Methods
        /// <summary>
        /// This closes the old channel, as Dispose does, and builds a new one in its place. It also
        /// records the endpoint values that InicializaServer uses for a relogin.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_valueA = valueA;
            this.g_valueB = valueB;
            // On the first call com is null and this does nothing; later it releases the previous
            // channel, ending its session before com is replaced.
            this.Dispose();
            // Only the wrapper's Channel is kept; it becomes the proxy that every forwarding
            // method uses.
            this.com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(valueA, valueB).Channel;
        }
        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Releases the current channel. A faulted channel is aborted, because WCF's Close throws
        /// on a faulted channel, and any other channel is closed gracefully. com still refers to
        /// the closed channel afterwards, so forwarded calls throw until Set_Appserver runs again.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // The cast relies on the proxy from Set_Appserver also implementing
                // IClientChannel, as WCF channel proxies do.
                System.ServiceModel.IClientChannel channel = (System.ServiceModel.IClientChannel)this.com;
                if (channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
    }
}
