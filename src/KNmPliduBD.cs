/*
 * Exposes a remote WCF service to COM clients as a DataSnap-style app server plus a set of custom
 * operations, forwarding each call to a session channel built from a host and port. Callers set up
 * the channel with Set_Appserver and then log in with ProgramLogin; both store their inputs in
 * fields so that InicializaServer can rebuild the channel and repeat the login when a call fails.
 * Each public method casts COM variants to object arrays, calls the matching channel operation and
 * maps WCF errors to COMException. Methods differ on communication failures and timeouts: some
 * reconnect and resend once, some reconnect without resending, others only report the error or
 * return 0.
 */
using KactusDiscovery;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPliduBD
{
    /// <summary>
    /// COM contract for the non-DataSnap operations, identified by this GUID; registered COM
    /// clients bind to its member order and signatures, so reordering or changing members here
    /// breaks them.
    /// </summary>
    [Guid("92893CA8-9DDA-4D5D-A356-B7F86760C3EF")]
    [ComVisible(true)]
    public interface IKNmPlidu
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }


    /// <summary>
    /// Serves both this interface and IAppServer, and AutoDual also publishes the public members of
    /// the class itself through a generated class interface.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPliduBD.KNmPlidu")]
    [Guid("F8E97A6B-D670-4C32-B0C2-5A3B328EA0B7")]
    public class KNmPlidu : IKNmPlidu, IDisposable, IAppServer
    {
        /// <summary>
        /// Appended after an exception's type name when a timeout or communication failure is
        /// reported as an expired session; some methods put two spaces between them and others
        /// none, e.g. "System.TimeoutException" directly followed by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Null until Set_Appserver runs; every forwarding call dereferences it inside its try, so
        /// calling any of them first fails with a NullReferenceException wrapped in a COMException.
        /// </summary>
        ServiceReference.IKNmPliduWCF com;

        #region Propiedades_Reconect
        /// <summary>
        /// Login array saved by ProgramLogin so that a reconnect can send the same array again.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// These two receive the outputs of the repeated login during a reconnect; only g_Txterror
        /// is read, to build the exception when that login returns 1.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint recorded by Set_Appserver and reused unchanged by InicializaServer.
        /// </summary>
        string g_host;
        string g_port;
        #endregion

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and repeats the stored login, throwing the
        /// server's error text when the login returns 1. ProgramLogin turns its own communication
        /// failures and timeouts into a 0 result, so a reconnect that cannot reach the server does
        /// not throw here and the caller's resend is the call that fails.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }
        //INTERFAZ DATASNAP
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Applies a delta through the provider. A communication failure triggers one reconnect
            // and one retry, a timeout only the reconnect. A second failure in the retry is not
            // caught here and reaches COM as it is.
            object result;
            try
            {
                // OwnerData is passed by ref, so any value the server sends back replaces the
                // caller's.
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which reaches the COM caller as a
                // null variant instead of an empty one.
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler has to stay
                // ahead of the CommunicationException one; in the other order a server-side fault
                // would be taken for a lost connection and the delta resent.
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return DBNull.Value;
                return result;
            }
            catch (TimeoutException anyEx)
            {
                // The server may have applied the delta before the reply timed out, so it is not
                // resent after reconnecting. The timeout is reported as the inactivity message.
                InicializaServer();
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                // Any other exception is flattened into its type name plus its message with no
                // separator, so the COM caller sees text like "System.InvalidOperationException"
                // followed directly by the message, and the original type and stack are lost.
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // Params always reaches the server as an object array: DBNull becomes "" and then,
            // like any non-array value, is wrapped in a one-element array, so DBNull gives [""]
            // and 5 gives [5], while an object[] is sent as it is.
            if (Params is DBNull)
                Params = "";
            object[] parms;
            if ((Params is object[]) && !(Params is DBNull))
                parms = (object[])Params;
            else
            {
                parms = new object[1];
                parms[0] = Params;
            }

            object result;
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                // The caller's Params is set to "" after every successful call, so values the
                // server writes back into parms are not returned through it; OwnerData, by
                // contrast, does come back from the server.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // A communication failure and a timeout both reconnect and resend the identical
                // request once; if the resend fails, its exception leaves the handler and reaches
                // COM without being converted.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parms, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parms;
            // Any Data other than DBNull must be an object array, and this cast is outside the
            // try, so another type escapes as InvalidCastException instead of a COMException;
            // DBNull is sent as [""].
            if (!(Data is DBNull))
                parms = (object[])Data;
            else
            {
                parms = new object[1];
                parms[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // Only a communication failure reconnects and resends; a timeout is reported as
                // the inactivity message with no reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parms);
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // Same policy as AS_DataRequest: one reconnect and resend after a lost connection,
                // and a timeout reported as an expired session.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // The resend passes the same ProviderName and OwnerData to the new channel after
                // the repeated login.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // Row and RequestType are resent unchanged once the channel is rebuilt.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                // AS_Execute never reconnects: a communication failure is reported with its own
                // message only, and a timeout with the inactivity message.
                COMException newEx = new COMException(anyEx.Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        /// <summary>
        /// Stores the endpoint values before building the channel, so a later reconnect uses the
        /// same ones. Calling this again aborts the previous channel before replacing com.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The cast works because WCF channel proxies implement IClientChannel alongside the
            // service contract.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPliduWCF>(host, port).Channel;
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the call, so even a login that fails or
                // throws becomes the array that InicializaServer sends later.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try and returns to COM
                // as a COMException with only its message.
                object[] parms = (object[])p_data_in;
                object[] parmsOUT;
                int ret = com.ProgramLogin(parms, out parmsOUT, out p_txtError);
                p_data_out = parmsOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException ex)
            {
                // Network failures and timeouts are returned, not thrown: the result is 0, the
                // error text is the exception message, and p_data_out holds the boxed integer 0
                // instead of an array.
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
            catch (Exception anyEx)
            {
                // Unlike most other methods, this COMException carries only the message, without
                // the exception type name.
                COMException generalEx = new COMException(anyEx.Message);
                throw generalEx;
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parms;
            // DBNull is sent as the one-element array [""]; anything else must be an object array,
            // and this cast runs before the try.
            if (pDataIN is DBNull)
            {
                parms = new object[1];
                parms[0] = "";
            }
            else
                parms = (object[])pDataIN;
            try
            {

                object[] parmsOUT;
                int ret = com.Generic(parms, out parmsOUT);
                pDataOUT = parmsOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                // Generic never reconnects; a lost connection and a timeout are both reported as
                // the inactivity message.
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + anyEx.Message);
                throw generalEx;
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                // From here on, the type name and the message are joined with two spaces.
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array pArrPrograma comes back as a
                // COMException that names InvalidCastException.
                object[] parms = (object[])pArrPrograma;
                object[] parmsOUT;
                com.BuscarPathProgramaArreglo(parms, pStParams, pStTipUsua, pStCodUsua, out parmsOUT);
                pDataOUT = parmsOUT;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parms = (object[])pDataIN;
                return com.GenerarRMT(parms);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] parms = (object[])pDataIN;
                com.AsignaEmpresa(parms);
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (TimeoutException anyEx)
            {
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        /// <summary>
        /// EjecutarSQL reconnects once on a communication failure or a timeout. After a communication
        /// failure it resends the same statement. After a timeout it reports the inactivity message
        /// and does not resend, because the server may already have run the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parms = (object[])pDataIN;
                object[] parmsOUT;
                int ret = com.EjecutarSQL(parms, out parmsOUT, out pStError);
                pDataOUT = parmsOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // If the repeated login returns 1, InicializaServer's COMException leaves this
                // handler directly and the statement is not resent.
                InicializaServer();
                object[] parms = (object[])pDataIN;
                object[] parmsOUT;
                int ret = com.EjecutarSQL(parms, out parmsOUT, out pStError);
                pDataOUT = parmsOUT;
                return ret;
            }
            catch (TimeoutException anyEx)
            {
                InicializaServer();
                COMException newEx = new COMException(anyEx.GetType().FullName + "  " + Message);
                throw newEx;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] parms = (object[])pDataIn;
                object[] parmsOut;
                int ret = com.Procesar(parms, out parmsOut, out pStError);
                pDataOut = parmsOut;
                return ret;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException ex)
            {
                // Like ProgramLogin, Procesar reports communication failures and timeouts through
                // its result instead of throwing: it returns 0, puts the exception message in
                // pStError and sets pDataOut to a boxed 0, with no reconnect.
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
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {

                object[] parms = (object[])pDataIn;
                object[] parmsOut;
                int ret = com.Progreso(parms, out parmsOut, out pStError);
                pDataOut = parmsOut;
                return ret;
            }
            catch (FaultException ex)
            {
                COMException newEx = new COMException(ex.Message);
                throw newEx;
            }
            catch (CommunicationException)
            {
                // Progreso reconnects and resends after both a communication failure and a
                // timeout, as AS_GetRecords does; the second attempt is not guarded, so its
                // exception reaches COM unconverted.
                InicializaServer();
                object[] parms = (object[])pDataIn;
                object[] parmsOut;
                int ret = com.Progreso(parms, out parmsOut, out pStError);
                pDataOut = parmsOut;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] parms = (object[])pDataIn;
                object[] parmsOut;
                int ret = com.Progreso(parms, out parmsOut, out pStError);
                pDataOut = parmsOut;
                return ret;
            }
            catch (Exception anyEx)
            {
                COMException generalEx = new COMException(anyEx.GetType().FullName + "  " + anyEx.Message);
                throw generalEx;
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }//OnChannelFaulted

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead; com is
        /// not cleared, so later calls still go to the closed channel.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }//Dispose
    }
}
