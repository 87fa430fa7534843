/*
 * Exposes a remote application server to COM clients. Each public method casts the COM arguments
 * to the array shapes the service contract expects, calls the same-named operation on a WCF
 * session channel, and turns the failures it catches into COMException. Set_Appserver has to run
 * first, because it builds the channel and records host and port; ProgramLogin records its input
 * so a lost session can be rebuilt. After a transport failure some methods call InicializaServer,
 * which opens a new channel to the stored endpoint and repeats the stored login. The read methods
 * then resend the call once, while AS_ApplyUpdates and EjecutarSQL only report the failure, and
 * Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmBasldBD.ServiceReference;
using System.ServiceModel;

namespace KNmBasldBD
{
    /// <summary>
    /// COM clients reach the class through this ProgId and the dual class interface; its AS_
    /// methods serve Midas.IAppServer and forward to the same-named service operations.
    /// </summary>
    [ComVisible(true)]
    [Guid("DFBF8E44-63E4-4A79-91C3-A159F0DFCD88")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmBasldBD.KNmBasld")]

    public class KNmBasld : IKNmBasld, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Session channel to the service, null until Set_Appserver runs; a call made before that
        /// fails with a NullReferenceException inside its try block and reaches the caller as a
        /// COMException.
        /// </summary>
        private IKNmBasldWCF com;
        /// <summary>
        /// Input of the latest ProgramLogin, replayed by InicializaServer after a reconnect; it is
        /// stored before the cast, so even input that fails the cast is kept.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the replayed login in InicializaServer; g_Txterror then becomes
        /// the text of the COMException raised when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint of the last Set_Appserver call, reused by InicializaServer so a reconnect
        /// targets the same server.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception's type name when a transport failure or timeout is reported;
        /// the AS_ methods and Generic join them directly, BuscarFechaServidor through EjecutarSQL
        /// put two spaces between.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

    

        public KNmBasld()
        {

           
        }

        /// <summary>
        /// Rebuilds a lost session from stored state only: the endpoint from Set_Appserver and
        /// whatever the last ProgramLogin put in g_data_in.
        /// </summary>
        private void InicializaServer()
        {
            // Set_Appserver aborts the old channel before creating the new one, so the login below
            // runs on the fresh channel.
            Set_Appserver(g_host, g_port);
            // Login result 1 is treated as failure and raised with the error text. A
            // CommunicationException or TimeoutException inside ProgramLogin also returns 1, so a
            // channel that is still down is raised here with the transport's text.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
           
        }

       

        /// <summary>
        /// Calling this again redirects every later call, including replayed logins, to the new
        /// host and port.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // The service contract requires a session, so a new channel starts a new server
            // session. That is why every reconnect is followed by a fresh ProgramLogin. The previous
            // channel, often faulted, is aborted, since nothing uses it again.
            if (com != null)
                ((IClientChannel)com).Abort();
            // Only the Channel is kept; later code casts it to IClientChannel for Abort, Close and
            // State, so the object returned has to implement that interface.
            com = new ServiceWrapper<IKNmBasldWCF>(host, port).Channel;
         

        }

    /// <summary>
    /// Sends a delta of changes; ErrorCount and OwnerData come back from the service through out
    /// and ref.
    /// </summary>
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            {
                try
                {

                    object result;
                    result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                    // COM callers get DBNull instead of a null reference, so a null result from
                    // the service reaches them as DBNull.Value.
                    if (result == null)
                        return DBNull.Value;
                    else
                        return result;
                }
                catch (FaultException faultEx)
                {
                    // Service faults keep only their message text, without the type name the other
                    // branches add.
                    throw new COMException(faultEx.Message);
                }
                catch (CommunicationException communicationEx)
                {
                    // The session is rebuilt for the next call, but the update is not sent again:
                    // the server may have applied it before the failure.
                    InicializaServer();

                    // Reached only if the reconnect succeeded; a failed reconnect throws its own
                    // COMException carrying the login error text instead.
                    throw new COMException(communicationEx.GetType().FullName + Message);
                }
                catch (TimeoutException timeoutEx)
                {
                    // Timeouts are handled like transport failures: reconnect, then report without
                    // resending.
                    InicializaServer();

                    throw new COMException(timeoutEx.GetType().FullName + Message);
                }
                catch (Exception ex)
                {
                    // Any other exception is reported as its type name joined to its message with
                    // no separator.
                    throw new COMException(ex.GetType().FullName + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads records from a provider; Params may arrive from COM as DBNull, a single value or
        /// an array, and is normalised to object[] because the contract takes ref object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";
            object[] prms;

            // Examples: DBNull becomes "" and then the one-element array {""}; an object[] is
            // passed as it is; any other value, null included, is wrapped as the only element.
            if (Params is Object[] && !(Params is DBNull))
                prms = (object[])Params;
            else
            {
                prms = new Object[1];
                prms[0] = Params;
            }
            try
            {
                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms , ref  OwnerData);

                // The caller's Params comes back as an empty string whatever the service left in
                // prms, while OwnerData is passed through by ref.
                Params = "";

                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {

                // Unlike AS_ApplyUpdates, the read is resent once after the session is rebuilt; an
                // exception from this second call is not caught here and reaches the caller as
                // thrown.
                InicializaServer();

                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);

                Params = "";

                return result;
            }
            catch (TimeoutException)
            {
                // Timeouts get the same single reconnect and resend as transport failures, which
                // the other read methods do not do for timeouts.
                InicializaServer();

                object result;
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref prms, ref OwnerData);

                Params = "";

                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends Data to a provider; DBNull becomes the one-element array {""}, and any other value
        /// has to be an object[] already.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] prms;
            // This cast runs before the try block, so a non-array value raises
            // InvalidCastException to the caller directly rather than a COMException; null passes
            // the cast and is sent as a null array.
            if (!(Data is DBNull))
                prms = (object[])Data;
            else
            {
                prms = new Object[1];
                prms[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // One reconnect and resend for transport failures; timeouts below are only
                // reported, with no reconnect.
                InicializaServer();

                return com.AS_DataRequest(ProviderName, prms);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Transport failures are retried once after InicializaServer; timeouts are reported
        /// without reconnecting.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {

                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// OwnerData travels by ref in both directions; a transport failure leads to one reconnect
        /// and resend.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {


                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is passed as it arrives, without the DBNull handling of AS_DataRequest; transport
        /// failures get one reconnect and resend.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// No reconnect or resend here: a transport failure surfaces with the transport's own
        /// message, and the channel stays as it is until a method that calls InicializaServer
        /// replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.Message);
                
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region IKNmBasld Members

        /// <summary>
        /// Logs in on the current channel and remembers the input for later reconnects; the
        /// service's result passes through unchanged, and 1 is what InicializaServer treats as
        /// failure.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                // Input that is not an object[] raises InvalidCastException, which the last catch
                // turns into a COMException carrying only the message.
                object[] data_in = (object[])p_data_in;

                object[] data_out;

                int result = com.ProgramLogin(data_in, out data_out, out p_txtError);

                p_data_out = data_out;

                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures during login are not thrown. The caller gets 1, as for a
                // refused login, with the exception text in p_txtError.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }

            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
             }
            catch (Exception ex)
            {
                // Unlike the other methods, the type name is not added to the message here.
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes {""} as in AS_DataRequest; the cast for other values also runs outside
        /// the try, so a non-array raises InvalidCastException directly.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] args_in;

            if (pDataIN is System.DBNull)
            {
                args_in = new object[1];
                args_in[0] = "";
            }
            else
                args_in = (object[])pDataIN;

            try
            {
                object[] data_out;
                int result = com.Generic(args_in, out data_out);
                pDataOUT = data_out;
                return result;


            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                // No reconnect happens here, so the channel stays as it is until a method that
                // calls InicializaServer replaces it.
                throw new COMException(communicationEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the date and time the service sends; failures in this method are reported, not
        /// retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Like BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa, this reports failures
        /// without reconnecting.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument comes back as a
        /// COMException carrying InvalidCastException's type name and message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arr_in = (object[])pArrPrograma;

                object[] arr_out;

                com.BuscarPathProgramaArreglo(arr_in, pStParams, pStTipUsua, pStCodUsua, out arr_out);
                pDataOUT = arr_out;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; a non-array argument is reported as a
        /// COMException, as in BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                return com.GenerarRMT(data_in);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// There is no result to return, so success is signalled only by the absence of an
        /// exception.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                com.AsignaEmpresa(data_in );
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result, with pDataOUT and pStError filled by the service
        /// on success.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                object[] data_result;

               int result = com.EjecutarSQL(data_in, out data_result, out pStError);

               pDataOUT = data_result;

                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException communicationEx)
            {
                // The session is rebuilt for the next call, but the SQL is not sent again: a
                // statement may already have run on the server before the failure.
                InicializaServer();

                throw new COMException(communicationEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeoutEx)
            {
                // Timeouts also rebuild the session without resending the statement.
                InicializaServer();

                throw new COMException(timeoutEx.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

      #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Nothing happens if Set_Appserver was never called; otherwise the channel is closed
        /// gracefully, or aborted when faulted, because Close on a faulted WCF channel throws.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();

                }
                else
                {

                    ((IClientChannel)com).Close();
                }

            }

        }
    }
}
