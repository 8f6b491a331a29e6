/*
 * Exposes a remote application server to COM clients by forwarding every call to a WCF session
 * channel held in `com`, and turns channel errors into COMException. Set_Appserver must run first
 * to build the channel, and ProgramLogin then records its input so that InicializaServer can
 * rebuild the channel and log in again with the same data. Except ProgramLogin, every forwarding
 * method wraps its call the same way. A FaultException becomes a COMException carrying its
 * message, and a CommunicationException triggers one reconnect and one retry. A TimeoutException
 * becomes the type name plus the session-expired text, and anything else becomes the type name
 * plus its message. Dispose closes the channel, or aborts it if it has faulted.
 */
using KactusDiscovery;
using System;
using System.Runtime.InteropServices;
using Midas;
using KBpModalBD.ServiceReference;
using System.ServiceModel;

namespace KBpModalBD
{
    /// <summary>
    /// ComVisible, the fixed Guid and the ProgId let COM clients create the class by name, and
    /// AutoDual exposes its public members through a dual class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("785EDB8F-7911-43B1-8DC8-0638218D6D22")]
    [ProgId ("KBpModalBD.KBpModal")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBpModal : IKBpModal, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy for the remote service, null until Set_Appserver runs and replaced on each
        /// reconnect; Set_Appserver and Dispose cast it to ICommunicationObject and IClientChannel,
        /// so the channel object must implement both.
        /// </summary>
        private IKBpModalWCF com;

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_ApplyUpdates()
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // Holds the reply so that both the normal path and the retry path can map a null
            // result to DBNull.Value.
            object res;

            try
            {
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is returned as DBNull.Value, which COM receives as a null variant
                // rather than an empty object reference.
                if (res == null)
                    return DBNull.Value;
                return res;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so this clause must come
                // first; otherwise a fault the server reports on purpose would start a reconnect
                // and retry.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then retries once; an exception from the
                // retry leaves the catch block as it is, because sibling catch clauses do not
                // handle it, so it is not converted into a COMException.
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                    return DBNull.Value;
                return res;
            }
            catch (TimeoutException TimeoutEx)
            {
                // TimeoutException is not a CommunicationException, so it gets no retry; the
                // session-expired text follows the type name with no separator, as in
                // "System.TimeoutException" followed directly by the message.
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }

        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_GetRecords()
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] p_params;
            object res;

            // A null CommandText is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes "", and the else branch below wraps it, so the channel
            // receives the one-element array {""}.
            if (Params is DBNull)
                Params = "";
            // An object[] is passed through unchanged; any other value is wrapped, so Params = 5
            // is sent as {5}.
            if (Params is object[] && !(Params is DBNull))
                p_params = (object[])Params;
            else
            {
                p_params = new object[1];
                p_params[0] = Params;
            }

            try
            {
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_params, ref OwnerData);
                // Whatever the channel writes back into p_params is not copied out, and the COM
                // caller always gets "" in Params after a successful call.
                Params = "";
                return res;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_params, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }

        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_DataRequest()
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] p_data;
            // Any value that is not DBNull is cast to object[], and the cast runs before the try,
            // so a non-array argument reaches the caller as an InvalidCastException rather than a
            // COMException; DBNull is sent as {""}.
            if (!(Data is DBNull))
                p_data = (object[])Data;
            else
            {
                p_data = new object[1];
                p_data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p_data);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p_data);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }

        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_GetProviderNames()
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_GetParams()
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_RowRequest()
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Implementacion del metodo IAppServer.AS_Execute()
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }

        }




        /*
                 ------------------------------------------------------
                 Implementacion de los metodos de IKBpModal
                 -------------------------------------------------------
                  */

        private string g_server;
        private string g_port;
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Appended after the exception type name whenever a call times out.
        /// </summary>
        private string SessionExpiredMessage = "Su Sesión ha expirado, por favor ingrese nuevamente";

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Creates no channel, so each method other than Set_Appserver fails with a
        /// NullReferenceException, wrapped as a COMException, until Set_Appserver has run.
        /// </summary>
        public KBpModal()
        {
        }

        /// <summary>
        /// Reconnect path used by the CommunicationException handlers: rebuilds the channel from
        /// the stored server values and replays the last login input. A non-zero login result
        /// raises a COMException with the error text returned by the server.
        /// </summary>
        private void InicializaServer()
        {
            // The channel has to exist before the login replay, because ProgramLogin calls through
            // `com`.
            Set_Appserver(g_server, g_port);
            // The login output and error text are saved in fields, because the retried call has no
            // use for them.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Both values are kept so InicializaServer can rebuild the same channel. Any earlier
        /// channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_server = valueA;
            g_port = valueB;
            // Abort ends the old channel at once without a close handshake, which also works when
            // it has faulted, whereas Close would throw in that state.
            if (com != null)
                ((ICommunicationObject)com).Abort();
            com = new ServiceWrapper<IKBpModalWCF>(valueA, valueB).Channel;
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            // Login is not retried because it is itself the reconnect step; every failure becomes
            // a COMException with only the message and no type name.
            try
            {
                // Stored before the cast and the call, so InicializaServer replays this input even
                // if this login fails.
                g_data_in = p_data_in;
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                // The channel returns object[], which is handed back as a plain object so COM sees
                // a variant array.
                int ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return ret;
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
                throw new COMException(e.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] dataIn;
            // DBNull input is sent as the one-element array {""}; anything else is cast to
            // object[] before the try, so a non-array escapes as InvalidCastException.
            if (pDataIN is DBNull)
            {
                dataIn = new object[1];
                dataIn[0] = "";
            }
            else
                dataIn = (object[])pDataIN;


            object[] dataOut;
            int ret;
            try
            {
                // The out array from the channel is passed back unchanged as pDataOUT, and the
                // integer result is returned as is.
                ret = com.Generic(dataIn, out dataOut);

                pDataOUT = dataOut;
                return ret;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ret = com.Generic(dataIn, out dataOut);

                pDataOUT = dataOut;
                return ret;
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time as the channel delivers it, with the same wrapping
        /// and single retry as the other calls.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.BuscarFechaServidor();
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// No reply value; the only outcome the caller sees is success or a COMException.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                com.ActualizarSalidas(pStCodProg);
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try here, so a non-array argument is caught by the
                // general clause and reported as "System.InvalidCastException" followed by its
                // message.
                object[] arrPrograma = (object[])pArrPrograma;

                object[] dataOut;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);

                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The cast and the out variable are repeated because the ones declared in the try
                // block are not in scope inside the catch.
                InicializaServer();
                object[] arrPrograma = (object[])pArrPrograma;

                object[] dataOut;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);

                pDataOUT = dataOut;
                
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName +genEx.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast-inside-try pattern as BuscarPathProgramaArreglo, so a wrong argument
                // type comes back as a COMException.
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                return com.GenerarRMT(arrDataIN);

            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Sends the array to the server with no result; the retry after a reconnect sends the same
        /// array again.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                com.AsignaEmpresa(arrDataIN);
                
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {

                object[] arrDataIN = (object[])pDataIN;
                object[] dataOut;
                // The integer result and pStError both come from the server; a non-zero result is
                // returned, not thrown, so the caller must check it.
                int result = com.EjecutarSQL(arrDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;

                return result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry resends the same input after reconnecting, so the statement runs a
                // second time whenever the first attempt fails with a CommunicationException.
                InicializaServer();
                object[] arrDataIN = (object[])pDataIN;
                object[] dataOut;
                int result = com.EjecutarSQL(arrDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;

                return result;
            }
            catch (TimeoutException TimeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(TimeoutEx.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception genEx)
            {
                throw new System.Runtime.InteropServices.COMException(genEx.GetType().FullName + genEx.Message);
            }
        }

        /// <summary>
        /// Releases the channel if one was created; when Set_Appserver never ran there is nothing
        /// to do.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted channel is aborted and any other
                // state gets a graceful Close.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((ICommunicationObject)com).Close();
                }
            }
        }
    }

    /// <summary>
    /// COM interface with a fixed Guid, listing the non-IAppServer operations the class exposes to
    /// COM clients.
    /// </summary>
    [ComVisible(true)]
    [Guid("70186B10-D300-45F5-9F17-DF0D92E322E1")]
    public interface IKBpModal
    {
        /// <summary>
        /// Must be called before any other member, because it creates the channel that every other
        /// member uses.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
        /// <summary>
        /// Call after Set_Appserver; the input given here is kept and replayed whenever a later
        /// call has to reconnect.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Returns the server's integer result; the out arguments carry the result rows and any
        /// error text.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
