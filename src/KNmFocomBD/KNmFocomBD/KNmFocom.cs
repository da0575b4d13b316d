/*
 * Exposes a WCF service contract to COM callers by forwarding each call through one client
 * channel, turning COM variants into object arrays and rethrowing failures as COMException.
 * Set_Appserver must run before any other call, since it builds the channel that every method
 * uses. ProgramLogin keeps its input so that InicializaServer can rebuild the channel from the
 * stored server and service and log in again. Several methods use that to retry once after a
 * communication or timeout failure. Dispose closes or aborts the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmFocomBD.ServiceReference;
using Midas;

namespace KNmFocomBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID, so COM clients bind to these members; AS_* members
    /// come from IAppServer on the class.
    /// </summary>
    [ComVisible(true), Guid("1B184D62-A832-4F81-AA2E-CA2BFD5F90EB")]
    public interface IKNmFocom
    {
        void Set_Appserver(string pStServidor, string pStServicio);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual exposes the class members to both late-bound and early-bound COM clients under the
    /// given ProgId.
    /// </summary>
    [ComVisible(true), ProgId("KNmFocomBD.KNmFocom"), ClassInterface(ClassInterfaceType.AutoDual), Guid("411A6EC3-56FC-47B6-AD2D-75F470364BDE")]
    public class KNmFocom : IKNmFocom, IAppServer, IDisposable
    {
        /// <summary>
        /// Client channel to the service; it is null until Set_Appserver runs, and it is replaced
        /// on every reconnect.
        /// </summary>
        IKNmFocomWCF com;
        /// <summary>
        /// Text appended to the exception type name when a call times out or loses its connection
        /// without a retry, so the COM user is told to log in again.
        /// </summary>
        readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login payload from the last ProgramLogin call, replayed by InicializaServer when it
        /// reconnects.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the reconnect login's output, which nothing else reads.
        /// </summary>
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Kept by Set_Appserver so InicializaServer can rebuild the channel to the same endpoint.
        /// </summary>
        string g_servidor, g_servicio;

        public KNmFocom()
        {
        }

        #region Reintento de Conexión

        /// <summary>
        /// Rebuilds the channel and repeats the last login. The order matters: ProgramLogin goes
        /// through com, so the new channel must exist first. A return of 1, which ProgramLogin also
        /// produces on its own connection failures, becomes a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out  g_Txterror) == 1)
                throw new COMException(g_Txterror);

        }

        #endregion

        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            g_servidor = pStServidor;
            g_servicio = pStServicio;
            // Only the Channel of the wrapper is kept; Dispose later casts it to IClientChannel.
            com =  new ServiceWrapper<IKNmFocomWCF>(pStServidor, pStServicio).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // The cast relies on the channel object also implementing IClientChannel, as WCF
                // proxies do.
                IClientChannel channel = (IClientChannel)com;
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        #endregion

        #region IAppServer Members

        /// <summary>
        /// Retries once after a CommunicationException or a TimeoutException, each time after a
        /// reconnect and login. The retry sits outside the try, so an exception from the second
        /// attempt reaches the caller without being wrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, so the COM caller gets a database-null
                // variant instead of a null reference.
                if (result == null)
                {
                    result = System.DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    result = System.DBNull.Value;
                }
                return result;

            }
            catch (TimeoutException)
            {

                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    result = System.DBNull.Value;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);

            }

        }

        /// <summary>
        /// Normalizes COM inputs before the call and retries once after a connection loss or
        /// timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes an empty string. The string is not an array, so below it is
            // wrapped as {""}.
            if (Params is DBNull) Params = "";

            object[] pars;


            // An object[] is passed through as is. Any other value is wrapped in a one-element
            // array: Params = 5 gives pars = {5}.
            if (Params is object[] && !(Params is DBNull))
                pars = (object[])Params;
            else
            {
                pars = new Object[1];
                pars[0] = Params;
            }

            object result;

            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                // The caller's Params is reset to an empty string after the call, so the pars
                // array updated by the service never reaches the COM side.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;

            }
            catch (TimeoutException)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pars, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// A DBNull Data is sent as {""}. Any other value must be an object[]; the cast happens
        /// before the try, so a mismatch throws InvalidCastException unwrapped.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] vDATA;
            if (Data is DBNull)
            {
                vDATA = new object[1];
                vDATA[0] = "";
            }
            else
                vDATA = (object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, vDATA);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, vDATA);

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
        /// Same handling as AS_DataRequest: one retry after a communication failure, and a
        /// message-only error on timeout.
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
                InicializaServer();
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
        /// OwnerData is passed by ref, so a retry sends whatever value the first attempt left in
        /// it.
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
                InicializaServer();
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
        /// Forwards the row request; it reconnects and retries once only on a
        /// CommunicationException.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
                InicializaServer();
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
        /// Unlike the other AS_* members, this one never reconnects. A lost connection is wrapped
        /// with the exception's own message rather than the re-login text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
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

        #region Métodos Genéricos

        /// <summary>
        /// The input is stored before the cast and the call, so InicializaServer can replay it even
        /// if this attempt fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try
            {
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input ends in the general catch as a
                // COMException.
                object[] p_data = (object[])p_data_in;

                object[] l_data;
                int l_resultado = com.ProgramLogin(p_data, out l_data, out p_txtError);
                p_data_out = l_data;
                return l_resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Passes an array payload to the service and hands back its array and result code. This
        /// method does not reconnect on failure.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] p_data_in;
            
            // A DBNull input is sent as the one-element array {""}. The cast on the other branch
            // runs before the try, so a non-array input throws InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                p_data_in = new object[1];
                p_data_in[0] = "";
            }
            else
                p_data_in = (object[])pDataIN;

            try
            {

                object[] l_data;
                int l_resultado = com.Generic(p_data_in, out l_data);
                pDataOUT = l_data;
                return l_resultado;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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

        #endregion

        #region Métodos Propios


        /// <summary>
        /// Returns the service's date. Connection loss and timeout are both reported as the type
        /// name, two spaces and the re-login message.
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

        /// <summary>
        /// Calls the service with the given code and reports failures like BuscarFechaServidor,
        /// with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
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

        /// <summary>
        /// The array cast sits inside the try, so a non-array pArrPrograma surfaces as a
        /// COMException built from the type name and message.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] lArrPrograma = (object[])pArrPrograma;
                object[] lData;
                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out lData);
                pDataOUT = lData;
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

        /// <summary>
        /// Sends the payload as an object[] and returns the service's integer result. Failures are
        /// wrapped without reconnecting.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] lData = (object[])pDataIN;
                return com.GenerarRMT(lData);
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

        /// <summary>
        /// Same error handling as GenerarRMT, for a call that returns nothing.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lData = (object[])pDataIN;
                com.AsignaEmpresa(lData);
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

        /// <summary>
        /// Retries once after a CommunicationException or a TimeoutException, after a reconnect and
        /// login. As in AS_ApplyUpdates, an error on the retry is not wrapped.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] l_data_in;
            object[] l_data_out;
            int l_out;
            try
            {
                l_data_in = (object[])pDataIN;
                l_out = com.EjecutarSQL(l_data_in, out l_data_out, out pStError);
                pDataOUT = l_data_out;
                return l_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because the retry path cannot assume l_data_in was
                // assigned; the first cast may itself be what failed.
                l_data_in = (object[])pDataIN;
                l_out = com.EjecutarSQL(l_data_in, out l_data_out, out pStError);
                pDataOUT = l_data_out;
                return l_out;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                l_data_in = (object[])pDataIN;
                l_out = com.EjecutarSQL(l_data_in, out l_data_out, out pStError);
                pDataOUT = l_data_out;
                return l_out;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion

    }
}
