/*
 * Forwards COM calls to a session-based WCF service channel, so COM clients can use the IKBpReven
 * and IAppServer operations remotely. Set_Appserver must run first to build the channel, and then
 * ProgramLogin, whose input is kept so that InicializaServer can rebuild the channel and log in
 * again. Six of the AS_ methods do that on a CommunicationException and then repeat their call
 * once; AS_Execute and the IKBpReven methods never reconnect. Each method reshapes COM-style
 * arguments such as DBNull or plain object into the object[] forms the contract expects, and
 * reports failures as COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Midas;
using KactusDiscovery;

using KBpRevenBD.ServiceReference;

namespace KBpRevenBD
{
    [ComVisible(true)]
    [Guid("4AD0FD0E-559C-4692-BE73-34B3D6532E35")]
    [ProgId("KBpRevenBD.KBpReven")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
	
    public class KBpReven : IKBpReven, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the service. It is null until Set_Appserver runs, and each call to
        /// Set_Appserver replaces it. A call made before it is set hits a NullReferenceException,
        /// which the catch-all blocks turn into a COMException.
        /// </summary>
        private IKBpRevenWCF com;
        /// <summary>
        /// Login input from the last ProgramLogin call, which InicializaServer replays. It is
        /// stored before the service call, so a login that fails still replaces it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the outputs of the login that InicializaServer
        /// replays. Only the error text is read, to build that method's exception.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint values from the last Set_Appserver call, reused when InicializaServer rebuilds
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text added after the exception type name for timeouts, and also for communication
        /// errors in Generic and the methods after it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null reply is turned into DBNull.Value, so the COM caller receives a database null. No
        /// other method maps null this way.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // Catch order matters here and in every method below. FaultException derives from
            // CommunicationException, so it is caught first, and a fault sent back by the service
            // is reported without any reconnect.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The channel is rebuilt and the login replayed, then the call is repeated once.
                // The repeated call sits inside the catch block, so an exception from it reaches
                // the caller without being converted to COMException.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null) return DBNull.Value;
                return result;
            }
            catch (TimeoutException Exc)
            {
                // TimeoutException is not a CommunicationException, so a timed-out call is never
                // retried; the caller gets the type name followed by Message.
                throw new COMException(Exc.GetType().FullName + "  " + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // Params always reaches the service as an object[]. DBNull becomes [""], an array is
            // passed through as is, and any other value is wrapped in a one-element array: for
            // example 5 becomes [5] and null becomes [null].
            if (Params is DBNull) Params = "";
            object[] Params2 = null;
            if (Params is object[] && !(Params is DBNull))
            {
                Params2 = (object[])Params;
            }
            else
            { 
                Params2 = new object[1];
                Params2[0] = Params;
            }

            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params2, ref OwnerData);
                // The caller's Params is reset to an empty string, so any values the service wrote
                // back into Params2 are not returned through the ref argument.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Same reconnect and single retry as AS_ApplyUpdates, sent with the same converted
                // arguments.
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Params2, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Data2;
            // DBNull becomes [""] and null passes through as a null array. Any other Data is cast
            // to object[]. Because that cast is outside the try block, a non-array value fails
            // with InvalidCastException rather than COMException.
            if (!(Data is DBNull))
            {
                Data2 = (object[])Data;
            }
            else 
            {
                Data2 = new object[1];
                Data2[0] = "";
            }
            
            try
            {
                return this.com.AS_DataRequest(ProviderName, Data2);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The repeated call is not wrapped either, so a second failure reaches the COM
                // caller unconverted.
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, Data2);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// There are no arguments to reshape; only the error wrapping and the reconnect-and-retry
        /// apply.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        /// <summary>
        /// Row is forwarded without conversion, unlike Data in AS_DataRequest and Params in
        /// AS_GetRecords.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Exc)
            {
                // Unlike the other AS_ methods, a lost connection is not repaired here. The error
                // is reported with the exception's own text and the call is not repeated.
                throw new COMException(Exc.Message);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
		{
            try
            {
                // Stored before the call so that InicializaServer can replay this login later.
                // p_data_in must be an object[] or null; any other type fails the cast below, and
                // the catch-all turns that into a COMException.
                this.g_data_in = p_data_in;
                object[] pDataOUT;

                // The service's login code is returned unchanged. InicializaServer treats 0 as
                // success and any other value as failure.
                int ret = this.com.ProgramLogin((object[])p_data_in, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return ret;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Exc)
            {
                if (((IClientChannel)this.com).State != CommunicationState.Opened)
                {
                    throw new COMException(Exc.Message);
                }
                else
                {
                    throw new COMException(Exc.Message);
                }
            }
            catch (TimeoutException Exc)
            {
                // A timeout during login does not throw; the caller gets -1, a failure, with the
                // timeout text in p_txtError.
                p_data_out = 0;
                p_txtError = Exc.Message;
                return -1;
            }
            catch (Exception Exc)
            {
                // Only the message is passed on here, without the exception type name that the
                // other methods put in front of it.
                throw new COMException(Exc.Message);
            }

		}

        public int Generic(object pDataIN, out object	pDataOUT)
        {

            object[] pDataIN2;
            // Same input rule as AS_DataRequest: DBNull becomes [""], null passes through, and
            // other values are cast to object[] outside the try block.
            if (!(pDataIN  is DBNull))
            {
                pDataIN2 = (object[])pDataIN;
            }
            else
            {
                pDataIN2 = new object[1];
                pDataIN2[0] = "";
            }

            try
            {
                object[] pDataOUT2;
                int result = this.com.Generic(pDataIN2, out pDataOUT2);
                pDataOUT = pDataOUT2;
                return result;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException Exc)
            {
                // A CommunicationException is not retried here. The caller gets the type name
                // followed directly by Message, with no separator.
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (TimeoutException Exc)
            {
                throw new COMException(Exc.GetType().FullName + Message);
            }
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + Exc.Message);
            }
        }
		
        /// <summary>
        /// Uses the same wrapping as the IKBpReven methods after it. Faults keep their message,
        /// communication errors and timeouts become the type name plus Message, and nothing is
        /// retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
		{
            try
            {
                return this.com.BuscarFechaServidor();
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
		}
		
        public void ActualizarSalidas(string pStCodProg)
		{
            try
            {
			// The code string is forwarded unchanged; the service reply carries no value to hand
			// back.
			this.com.ActualizarSalidas(pStCodProg);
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
		}
		
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
		{
            try
            {
                object[] pDataOUT2;
                // pArrPrograma must be an object[] or null. The cast is inside the try block, so
                // any other type comes back as a COMException that starts with the
                // InvalidCastException type name.
                this.com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                // The out array is handed back as a plain object, matching the COM-facing
                // signature.
                pDataOUT = pDataOUT2;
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
		}
		
        public int GenerarRMT(object pDataIN)
		{
            try
            {
                // The service's integer result is returned as is; no meaning is given to it here.
                return this.com.GenerarRMT((object[])pDataIN);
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
		}
		
        public void AsignaEmpresa(object pDataIN)
		{
            try
            {
                // Same cast rule as GenerarRMT: pDataIN must be an object[] or null.
                this.com.AsignaEmpresa((object[])pDataIN);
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
		}

        /// <summary>
        /// Unlike ProgramLogin, a timeout here throws instead of returning a code. pStError
        /// therefore only carries text that the service itself returned.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                int result = this.com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return result;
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
            catch (Exception Exc)
            {
                throw new COMException(Exc.GetType().FullName + "  " + Exc.Message);
            }
        }
		
		#region Constructor
        /// <summary>
        /// Creates no channel. Set_Appserver must be called before any forwarding method, or that
        /// method fails with a COMException.
        /// </summary>
        public KBpReven()
		{
		}
		#endregion

        #region Private
        /// <summary>
        /// Rebuilds the channel, then logs in again with the stored login data; any nonzero login
        /// result is raised with its error text. Both steps must come before the caller's
        /// retry.
        /// </summary>
        private void InicializaServer()
        {
            // Uses the host and port stored by the last Set_Appserver call; before any such call,
            // both are null.
            Set_Appserver(this.g_host, this.g_port);
            // The replayed login writes its outputs into fields, not back to the original caller.
            // A timeout there returns -1, so it also ends here as a COMException carrying the
            // timeout text. Its other exceptions propagate to the retrying method.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror)
                != 0)
            {
                throw new COMException(this.g_Txterror);
            }
        }
        #endregion
        #region IKBpReven Members

        /// <summary>
        /// Can be called again to switch the endpoint. The host and port stored here are what later
        /// reconnects use.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The channel this replaces is aborted, as it may already be faulted.
            if (this.com != null) ((IClientChannel)this.com).Abort();
            // The new channel has not logged in; InicializaServer runs ProgramLogin right after
            // calling this method.
            this.com = new ServiceWrapper<IKBpRevenWCF>(host,port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion
        #region IDisposable
        /// <summary>
        /// Releases only the channel. The field still holds it afterwards, so later calls fail
        /// until Set_Appserver replaces it.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead.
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
        #endregion
    }
}
