/*
 * Forwards calls from COM clients, including the Midas.IAppServer members, to a session-bound WCF
 * service reached through the channel held in com. Set_Appserver must run first, then
 * ProgramLogin: the host, port and login input they store let InicializaServer build a new channel
 * and log in again after a communication error or timeout. Array arguments arrive as object and
 * are cast to object[], and some methods turn DBNull into a one-element array holding "". The AS_
 * read calls retry once after such a re-login, AS_ApplyUpdates and EjecutarSQL log in again
 * without retrying, and the rest only report. Most caught errors are rethrown as COMException.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSlExpslBD.ServiceReference;
using KactusDiscovery;

namespace KSlExpslBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("812A35D7-A1EE-490C-A83D-B69D1F8A341E")]
    [ProgId("KSlExpslBD.KSlExpsl")]
    public class KSlExpsl : IKSlExpsl, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service channel; replaced by each Set_Appserver call and closed or aborted in Dispose.
        /// </summary>
        private IKactusService com;
        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer when it logs in again.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the re-login in InicializaServer; the error text decides
        /// whether that re-login counts as failed.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, used again by InicializaServer to build
        /// a new channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name when a communication error or timeout is reported to
        /// the caller.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// No channel is built here: until Set_Appserver runs, com is null and each forwarding call
        /// fails inside its try, ending as a COMException from the general catch.
        /// </summary>
        public KSlExpsl()
        {
        }


        /// <summary>
        /// Used by the catch blocks of a dropped session. It throws a COMException carrying the
        /// service's error text when the re-login is refused or does not reach the service.
        /// </summary>
        private void InicializaServer()
        {
            // A new channel comes first, because the old one may be faulted; the contract requires
            // a session, so the login has to be repeated on the new channel.
            Set_Appserver(g_host, g_port);
            // When ProgramLogin itself meets a communication error or a timeout it returns 0 with
            // the message in its error text, so the text counts as a failed re-login as well.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1 || !string.IsNullOrEmpty(g_Txterror))
            {
                // Thrown from inside a caller's catch block, this replaces the exception that
                // block was handling, so the caller sees the login error text instead.
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Stores host and port for later reconnects and points com at the Channel of a
        /// ServiceWrapper built for them.
        /// </summary>
        public void Set_Appserver(String host, String port)
        {
            g_host = host;
            g_port = port;

            com = new ServiceWrapper<IKactusService>(host, port).Channel;
        }

        #region AppServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object userResult;

            try
            {
                userResult = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // COM callers get DBNull.Value rather than a null reference when the service
                // returns nothing.
                if (userResult == null)
                    return System.DBNull.Value;

                return userResult;

            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                // A dropped session is followed by a new channel and login, but the update is not
                // sent again: the first attempt may have reached the server before the connection
                // dropped, and a second one would apply the delta twice.
                InicializaServer();
                throw new COMException(CommEx.GetType().FullName + this.Message);
            }
            catch (System.TimeoutException Toex)
            {
                // A timeout is handled in the same way.
                InicializaServer();
                throw new COMException(Toex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            object userResult;

            // The service receives "" instead of a null command text.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes "", so after the wrapping below the service gets a one-element array
            // holding "".
            if (Params is System.DBNull)
            {
                Params = "";
            }


            object[] inParams;

            // An array is passed as it is; any other value is wrapped, so Params = 5 becomes {5}
            // and DBNull becomes {""}.
            if (Params is object[])
            {
                inParams = (object[])Params;
            }
            else
            {
                inParams = new object[1];
                inParams[0] = Params;
            }

            try
            {
                userResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inParams, ref OwnerData);

                // On success the caller's Params is set to "", and whatever the service wrote back
                // into inParams is not handed to the caller.
                Params = "";
                return userResult;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // After the re-login the call is sent once more; this retry runs outside the try,
                // so its own exception reaches the caller without COMException wrapping.
                InicializaServer();
                userResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inParams, ref OwnerData);
                Params = "";
                return userResult;
            }
            catch (System.TimeoutException)
            {
                // A timeout gets the same re-login and single retry as a communication error.
                InicializaServer();
                userResult = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref inParams, ref OwnerData);
                Params = "";
                return userResult;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] inData;
            // DBNull becomes a one-element array holding "", since the service expects an array.
            if (Data is System.DBNull)
            {
                inData = new object[1];
                inData[0] = "";
            }
            else
            {
                // This cast is outside the try, so a value that is neither DBNull nor object[]
                // throws InvalidCastException without COMException wrapping.
                inData = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, inData);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Logs in again and retries once; a failure of the retry is not caught here.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, inData);
            }
            catch (System.TimeoutException Toex)
            {
                // Unlike a communication error, a timeout here brings no re-login or retry.
                throw new COMException(Toex.GetType().FullName + this.Message);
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
                // Takes no input, so a repeated request after a re-login sends the same call
                // again.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same re-login and single retry as AS_DataRequest; a timeout below is only
                // reported.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + this.Message);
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
                // OwnerData is passed by reference, so the service's value reaches the COM caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Re-login and one retry for a communication error; the retry passes the same
                // OwnerData reference.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + this.Message);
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
                // Row is forwarded as received, without the DBNull or array conversion done in
                // AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Communication errors lead to a re-login and one retry; timeouts are reported
                // only.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + this.Message);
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
                // Unlike the other AS_ calls, this one neither logs in again nor is retried after
                // a dropped connection. A communication error becomes a COMException at once.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException Ex)
            {
                // Carries only the exception's own message, without the type name or session text
                // used in the other catch blocks.
                throw new COMException(Ex.Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        #endregion AppServer



        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so InicializaServer can replay this login input later.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input ends in the general catch as a
                // COMException.
                object[] arrInput = (object[])p_data_in;
                object[] pReturn;

                int _resultado = com.ProgramLogin(arrInput, out pReturn, out p_txtError);
                p_data_out = pReturn;
                return _resultado;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                // Returns 0 with the error text instead of throwing; p_data_out then holds a boxed
                // 0 rather than an array, and InicializaServer tests this text.
                p_data_out = 0;
                p_txtError = CommEx.Message;
                return 0;
            }
            catch (System.TimeoutException Toex)
            {
                p_data_out = 0;
                p_txtError = Toex.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Only the message is passed on here, without the type name the other methods
                // prepend.
                throw new COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] datain;
            // DBNull becomes a one-element array holding "", as in AS_DataRequest.
            if (pDataIN is System.DBNull)
            {
                datain = new object[1];
                datain[0] = "";
            }
            else
            {
                // Outside the try: a value that is neither DBNull nor object[] throws
                // InvalidCastException unwrapped.
                datain = (object[])pDataIN;
            }

            try
            {
                object[] outParams;
                int ret = com.Generic(datain, out outParams);
                pDataOUT = outParams;
                return ret;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                // Generic does not log in again after a communication error; the caller gets the
                // type name followed by Message.
                throw new COMException(CommEx.GetType().FullName + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + Message);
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
                // A server date is returned only on success; every failure is thrown, never a
                // default DateTime.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                // These methods put two spaces between the type name and the text, unlike the AS_
                // methods.
                throw new COMException(CommEx.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + this.Message);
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
                // No output is returned, so a success shows only as the absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + this.Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + this.Message);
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
                // The cast is inside the try, so a non-array argument ends in the general catch as
                // a COMException.
                object[] arrInput = (object[])pArrPrograma;
                object[] outData;
                com.BuscarPathProgramaArreglo(arrInput, pStParams, pStTipUsua, pStCodUsua, out outData);
                // pDataOUT is set only on success; every failure path throws.
                pDataOUT = outData;

            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + Message);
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
                object[] arrInput = (object[])pDataIN;
                // The service's int result is returned unchanged.
                return com.GenerarRMT(arrInput);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + Message);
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
                object[] arrInput = (object[])pDataIN;
                // Forwarded with no re-login on any error.
                com.AsignaEmpresa(arrInput);
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + Message);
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
                object[] arrInput = (object[])pDataIN;
                object[] out_table;
                int filasModif;
                // The service's int result is returned as the method's result, and its error text
                // goes straight to pStError.
                filasModif = com.EjecutarSQL(arrInput, out out_table, out pStError);
                pDataOUT = out_table;
                return filasModif;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                // The session is rebuilt, but the SQL is not sent again: if the first attempt ran
                // before the drop, the statement would run twice.
                InicializaServer();
                // Even when the re-login succeeds, the caller still gets this exception and has to
                // decide whether to send the SQL again.
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                // Same as the communication case: new session, no resend.
                InicializaServer();
                throw new COMException(Toex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int procesar(object pDataIn, out object pDataOut, out string Param3)
        {
            try
            {
                object[] arrInput = (object[])pDataIn;
                object[] outParam;
                // Forwarded like EjecutarSQL but without any re-login on failure.
                int ret = com.procesar(arrInput, out outParam, out Param3);
                pDataOut = outParam;
                return ret;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public int progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrInput = (object[])pDataIn;
                object[] outParam;
                // Same forwarding and error handling as procesar.
                int ret = com.progreso(arrInput, out outParam, out pStError);
                pDataOut = outParam;
                return ret;
            }
            catch (System.ServiceModel.FaultException FaultEx)
            {
                throw new COMException(FaultEx.Message);
            }
            catch (System.ServiceModel.CommunicationException CommEx)
            {
                throw new COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException Toex)
            {
                throw new COMException(Toex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }


        #region IDisposable members


        /// <summary>
        /// This handler is empty and is attached to no channel.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// Safe to call when Set_Appserver never ran, since com is then null; com is not cleared
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted and any
                // other is closed normally.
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

        #endregion
    }
}
