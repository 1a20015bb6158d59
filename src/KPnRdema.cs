/*
 * Exposes a remote data service to COM clients. KPnRdema implements the COM-visible IKPnRdema and
 * Midas.IAppServer by forwarding each call over a WCF channel typed as IKPnRdemaWCF, and it turns
 * failures into COMException. Set_Appserver must be called first, since it builds the channel from
 * g_valueA and g_valueB and stores them. ProgramLogin then logs in and keeps its input in
 * g_data_in. With these stored values, InicializaServer can rebuild the channel and log in again
 * after a CommunicationException, and several methods then repeat the failed call once. Variant
 * inputs such as DBNull or single values are reshaped into object[] before they are sent.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KPnRdemaBD.ServiceReference;

namespace KPnRdemaBD
{
    /// <summary>
    /// The AutoDual class interface exposes every public member of the class, including the
    /// Midas.IAppServer methods, to both early- and late-bound COM clients under this ProgId.
    /// </summary>
    [ComVisible(true), Guid("A9AB4795-5393-442B-A972-8557BB572595"), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KPnRdemaBD.KPnRdema")]

    public class KPnRdema : IKPnRdema, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs. Any forwarding call made before that fails with a
        /// NullReferenceException inside its try block, and the general catch turns it into a
        /// COMException.
        /// </summary>
        private IKPnRdemaWCF com;
        /// <summary>
        /// Appended after an exception type name when a call times out, and also when the
        /// connection is lost in the methods that do not retry. It tells the user the idle time ran
        /// out and asks them to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        //Variables para reconectar al elemento que entrega discovery
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_valueA;
        private string g_valueB;


        /// <summary>
        /// Leaves com null. COM activation uses this parameterless constructor, so clients must
        /// call Set_Appserver before any other member.
        /// </summary>
        public KPnRdema()
        {

        }
        #region Metodos de inicialization
        /// <summary>
        /// Rebuilds the channel from the g_valueA and g_valueB saved by Set_Appserver, then repeats
        /// the login with the g_data_in saved by ProgramLogin. It throws only when that login
        /// returns 1, and uses the server's error text as the message. When the login returns 0,
        /// which ProgramLogin also returns on a connection or timeout failure, control goes back to
        /// the caller's repeated call.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
        #endregion Fin metodos de inicialization
        #region Methods
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object t_Result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so the COM caller receives a database-null
                // variant instead of an empty reference.
                if (t_Result == null)
                {
                    return DBNull.Value;
                }
                return t_Result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // FaultException derives from CommunicationException and is caught above, so this
                // branch handles only transport failures. The session is rebuilt and the same
                // update is sent once more.
                InicializaServer();
                object t_Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (t_Result == null)
                {
                    return DBNull.Value;
                }
                return t_Result;
            }
            catch (TimeoutException e)
            {
                // The server may have applied the delta already, so it is not sent again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                // Any other exception, for example an InvalidCastException, is reported as its
                // full type name followed directly by its message.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params is reshaped into the object[] the contract expects. DBNull first becomes an
            // empty string and is then wrapped like any other non-array value. For example, Params
            // = 7 gives {7}, DBNull gives {""}, and an object[] passes through unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object t_Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Whatever the service writes back into arrParams is dropped; the caller's Params
                // is reset to an empty string after every successful call, including the retried
                // ones.
                Params = "";
                return t_Result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object t_Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return t_Result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also rebuilds the session and repeats the
                // read.
                InicializaServer();
                object t_Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return t_Result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;
            // Any Data other than DBNull must already be an object[]. The cast sits before the try
            // block, so another type raises InvalidCastException directly to the caller.
            if (!(Data is DBNull))
            {
                arr = (object[])Data;
            }
            else
            {
                arr = new object[1];
                arr[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);

            }
            catch (TimeoutException e)
            {
                // A timeout is reported without reconnecting or retrying; the same holds in
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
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
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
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
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }


        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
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
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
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
                // A lost connection is reported with the exception message alone, and this call is
                // never repeated after a reconnect.
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            } 
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, whatever its outcome, so InicializaServer can repeat
                // exactly this login after a dropped connection.
                g_data_in = p_data_in;
                object[] DataReturn;
                // p_data_in must be an object[]; a failed cast lands in the general catch and
                // becomes a COMException carrying only its message.
                int intReturn = com.ProgramLogin((object[])p_data_in, out DataReturn, out p_txtError);
                p_data_out = DataReturn;
                return intReturn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // On connection loss or timeout this method does not throw. It returns 0, sets
                // p_data_out to the boxed integer 0 and passes the exception text back in
                // p_txtError.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0 ;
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arr;
            // DBNull input is sent as a one-element array holding an empty string. Any other input
            // must be an object[], and that cast is outside the try block.
            if (pDataIN is DBNull)
            {
                arr = new object[1];
                arr[0] = "";
            }
            else
            {
                arr = (object[])pDataIN;
            }
            try
            {
                object[] dataOut;
                int rtn = com.Generic(arr, out dataOut);
                pDataOUT = dataOut;
                return rtn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // A dropped connection is not repaired here; it is reported in the same way as a
                // timeout.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // From this method on, the messages put two spaces between the exception type name
                // and the text that follows.
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] dataOut;
                // pArrPrograma must be an object[]. The array returned by the service is handed
                // back to the COM caller unchanged as the out value.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]. A failed cast is caught by the general handler and
                // reported with its type name, which also applies to AsignaEmpresa and
                // EjecutarSQL.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                int rtn = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return rtn;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the session and runs the statement once more. This second call sits
                // inside a catch block, so an exception from it reaches the caller without being
                // converted to a COMException.
                InicializaServer();
                object[] dataOut;
                int rtn = com.EjecutarSQL((object[])pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return rtn;
            }
            catch (TimeoutException e)
            {
                // The server may have run the statement already, so it is not run again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        #endregion Methods

        #region Connection Methods
        /// <summary>
        /// Saves valueA and valueB for InicializaServer, then replaces com with the channel that
        /// ServiceWrapper creates from those two values.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Replaces the channel; the previous one is aborted so that its connection is released.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // The contract requires a session, so each new channel has its own server session.
            // That is why InicializaServer logs in again right after calling this method.
            this.com = new ServiceWrapper<IKPnRdemaWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel cannot be closed gracefully, so it is aborted. Any other channel is
        /// closed, which lets the close handshake complete.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                IClientChannel channel = (IClientChannel)this.com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion Connection Methods
    }

    #region Interfaz Public


    /// <summary>
    /// The early-bound COM interface for Set_Appserver, the login and the business calls. Array
    /// parameters are typed as object so that COM variants can pass through and be cast to object[]
    /// by the implementation.
    /// </summary>
    [ComVisible(true), Guid("869CE452-E713-4090-8624-71EAA696E3F4")]

    public interface IKPnRdema
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    #endregion Interfaz Public
}
