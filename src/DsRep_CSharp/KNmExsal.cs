/*
 * Exposes a COM class that forwards each call to a sessionful WCF service through a channel proxy,
 * and turns failures into a COMException, the exception type COM callers receive as an error.
 * Set_Appserver must run first: it stores the machine and instance and builds the channel that
 * every other method uses. ProgramLogin then saves its input array, so that InicializaServer can
 * rebuild the channel and replay the same login after a communication error. Some methods then
 * repeat the failed call once on the new channel, while others only report the error. Variant
 * arguments are turned into object[] before they go over the wire.
 */
#region Using directives

using System;
using System.Data.SqlClient;
using System.Resources;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;
using Midas;

using KactusDiscovery;

using KNmExsalBD.ServiceReference;
#endregion
namespace KNmExsalBD
{
    /// <summary>
    /// Registered COM clients bind to this fixed Guid and ProgId, so changing either breaks
    /// existing callers. AutoDual exposes the public members for both early and late binding.
    /// </summary>
    [Guid("15AA9CA7-8161-44BF-A960-513CEC3126EC")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmExsalBD.KNmExsal")]
    [ComVisible(true)]
    public class KNmExsal : IDisposable, KNmExsalBD.IKNmExsal, IAppServer       
    {
        /// <summary>
        /// Channel proxy, null until Set_Appserver runs. A call made before then fails with a
        /// NullReferenceException inside the try, which the catch-all blocks wrap as a
        /// COMException.
        /// </summary>
        private IKNmExsalWCF com;
        /// <summary>
        /// Appended to the exception's type name on timeout and communication errors. Some methods
        /// put two spaces between them and others put none. It tells the user the inactivity time
        /// was exceeded and asks them to log in again.
        /// </summary>
        private static readonly string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation needs a public parameterless constructor. No connection is made here; that
        /// waits for Set_Appserver.
        /// </summary>
        public KNmExsal()
        {
           
        }

        /// <summary>
        /// Rebuilds the channel from the stored machine and instance, then replays the last login
        /// with the stored input array. It relies on earlier calls to Set_Appserver and
        /// ProgramLogin having filled those fields. ProgramLogin also turns its own communication
        /// and timeout errors into a return of 1, and any return of 1 becomes a COMException
        /// carrying the error text.
        /// </summary>
        private void InicializaServer()
        {

            // A new channel replaces the failed one, because a faulted WCF channel cannot carry
            // further calls.
            Set_Appserver(g_maquina, g_instancia);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }

        /// <summary>
        /// Login input saved by ProgramLogin for replay. g_data_out and g_Txterror only receive the
        /// outputs of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint parts kept so InicializaServer can reconnect to the same server.
        /// </summary>
        private string g_maquina;
        private string g_instancia;


        #region IKNmExsal Members
        /// <summary>
        /// Establece el acceso al servidor KNmExsal
        /// </summary>
        /// <param name="pStMaquina">Nombre del maquina del Servidor KNmExsal</param>
        /// <param name="pStInstancia">Nombre de Instancia del Servidor KNmExsal</param>

        public void Set_Appserver(string pStMaquina, string pStInstancia)
        {
            this.g_maquina = pStMaquina;
            this.g_instancia = pStInstancia;
            // ServiceWrapper builds the proxy for this machine and instance, and its Channel is
            // the object every forwarding method calls.
            this.com = new ServiceWrapper<IKNmExsalWCF>(pStMaquina, pStInstancia).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        #endregion

        #region Appserver
         
        /// <summary>
        /// Forwards pending changes to the service. A null result comes back as DBNull.Value, so
        /// the COM caller gets a DBNull value rather than null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName,object Delta,int MaxErrors,out int ErrorCount,ref object OwnerData)
        {
            try
            {
                object obl = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (obl == null)
                    return System.DBNull.Value;
                else
                    return obl;

            }
            catch (System.ServiceModel.FaultException  ex)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // ahead of the CommunicationException one. Otherwise service faults would trigger
                // a reconnect and resend instead of being reported with the server's message.
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                // After a lost connection the channel is rebuilt and the update is sent once more.
                // Any exception from this second attempt leaves the method as it is, without being
                // wrapped in a COMException.
                this.InicializaServer();
                object obl = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (obl == null)
                    return System.DBNull.Value;
                else
                    return obl;
            }
            catch (System.TimeoutException tex)
            {
                // A timeout reconnects so the next call has a working channel, but this update is
                // not resent; the caller gets the inactivity message instead.
                this.InicializaServer();
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                // Remaining errors carry the exception's full type name joined directly to its
                // message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Normalises the inputs before the call: a null CommandText becomes "", and Params becomes
        /// an object[] to match the contract's ref object[] parameter. Unlike the other AS_
        /// methods, it resends after a timeout as well as after a communication error.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object paramedevuelve;

            if (CommandText == null)
                CommandText = "";

            // A DBNull from COM is replaced by "" before wrapping, so the server receives {""}
            // rather than a DBNull element.
            if (Params is DBNull)                            
                Params="";

            object[] param;

            // Params that is already an object[] passes through unchanged; any single value, such
            // as 5, is wrapped as {5}.
            if (Params is object[])
                param= (object[])Params;
             else 
            {
               param= new object[]{Params};
             }


            try
            {
                paramedevuelve = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The array the server writes back through param is not handed on. The caller's
                // Params is set to "" after every successful attempt.
                Params = "";
                return paramedevuelve;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                this.InicializaServer();
                paramedevuelve = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return paramedevuelve;
            }
            catch (System.TimeoutException)
            {
                // After a timeout the channel is rebuilt and the query is run again, with the
                // result handled the same way as in the first attempt.
                this.InicializaServer();
                paramedevuelve = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return paramedevuelve;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName+ex.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes the one-element array {""}. Anything else is cast to object[]
        /// before the try, so a value of another type raises InvalidCastException straight to the
        /// caller instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            if (Data is DBNull)
            {
                param = new object[1];
                param[0] = "";
            }
            else
                param = (object[])Data;


            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }

            catch (System.ServiceModel.CommunicationException fex)
            {
                this.InicializaServer();
                // Sent once more on the rebuilt channel. Timeouts, handled below, are only
                // reported and do not reconnect.
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest with no arguments: one reconnect and resend after a
        /// communication error, while timeouts are only reported.
        /// </summary>
        public object AS_GetProviderNames() 
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData goes to the service by reference, so whatever the server writes back reaches
        /// the COM caller, on the resend as well.
        /// </summary>
        public object AS_GetParams(string ProviderName,ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and OwnerData pass through without normalising, with one resend after a
        /// communication error.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Commands are never resent here. A communication error is reported with its own message
        /// and a timeout with the inactivity message, and neither reconnects, so the command is
        /// sent at most once per call.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }

            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.Message );
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region respecto a metodos
        /// <summary>
        /// Login de acceso al Servidor
        /// </summary>
        /// <param name="p_data_in">Arreglo de parametros pasados</param>
        /// <param name="p_data_out">Arreglo de parametros en retorno</param>
        /// <param name="p_txtError">Codigo de error que se obtiene en el proceso</param>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even if the login then fails, so InicializaServer always
                // replays the most recent login input.
                g_data_in = p_data_in;
                // A value that is not an object[] fails this cast inside the try and ends as a
                // COMException from the catch-all.
                object[] pdata_in = (object[])p_data_in;
                object[] pdata_out;
                int idevol = this.com.ProgramLogin(pdata_in, out pdata_out, out p_txtError);
                p_data_out = pdata_out;
                return idevol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                // Connection and timeout failures are returned as code 1 with the exception text
                // instead of being thrown, and p_data_out then holds the boxed integer 0 rather
                // than an array. InicializaServer relies on this code to raise its own
                // COMException.
                p_data_out = 0;
                p_txtError=fex.Message;
                return 1;
            }
            catch (System.TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError=tex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
            
        }

        /// <summary>
        /// Ejecuta metodo generico con Arreglos de parametros de entrada y salida
        /// </summary>
        /// <param name="pDataIN">Arreglo de parametros pasados</param>
        /// <param name="pDataOUT">Arreglo de parametros en retorno</param>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pdata_in;
            // Same DBNull-to-{""} rule as AS_DataRequest, and the cast for other values also sits
            // outside the try.
            if (pDataIN is System.DBNull)
            {
                pdata_in = new object[1];
                pdata_in[0] = ""; 
            }
            else
                pdata_in = (object[])pDataIN;

          
            try
            {
                object[] pdata_out;
                int idevol = this.com.Generic(pdata_in, out pdata_out);
                pDataOUT = pdata_out;
                return idevol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                // Communication errors are reported with the inactivity message; no reconnect or
                // resend is attempted.
                throw new COMException(fex.GetType().FullName + MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName+MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Metodo que devuelve la fecha del servidor
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
               // The date comes from the server, not the local machine. Every error is reported
               // without reconnecting, with two spaces between the type name and the text.
               return this.com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.GetType().FullName +"  " + MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  "+ MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName +"  " + ex.Message);
            }
        }

        
        /// <summary>
        /// Metodo que actualiza la tabla de salidas
        /// </summary>
        /// <param name="pStCodProg">Codigo del Programa</param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends only the program code and has no reconnect path, so any transport error
                // reaches the caller as a COMException.
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.GetType().FullName +"  " +MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName +"  " +ex.Message);
            }
        }

        /// <summary>
        /// Devuelve el path de los programas por medio de un arreglo
        /// </summary>
        /// <param name="pArrPrograma">Arreglo de programas</param>
        /// <param name="pStParams">Parametros de los programas</param>
        /// <param name="pStTipUsua">Usuario al cual se le busca el Path</param>
        /// <param name="pStCodUsua">Codigo Usuario al cual se le busca el path</param>
        /// <param name="pDataOUT">Parametro de Salida, puede devolver Arreglo si necesidad de Matriz</param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The program list must be an object[]. The array the service returns is handed to
                // the caller unchanged through pDataOUT.
                object[] pdata_in=(object[])pArrPrograma ;
                object[] pdata_out;
                this.com.BuscarPathProgramaArreglo(pdata_in, pStParams, pStTipUsua, pStCodUsua, out pdata_out);
                pDataOUT=pdata_out;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.GetType().FullName +"  " +MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName +"  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  "+ ex.Message);
            }
        }

        
        /// <summary>
        /// Llena la tabla de requerimientos y llena los datos de la tabla
        /// </summary>
        /// <param name="pDataIN">Parametros pasados</param>
        public int GenerarRMT(object pDataIN)
        {
            object[] pdata_in;
            try
            {
                pdata_in = (object[])pDataIN;
                // The service's integer code is returned unchanged to the COM caller.
                int idevol = this.com.GenerarRMT(pdata_in);
                return idevol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.GetType().FullName + "  " +MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " +MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName +"  " +ex.Message);
            }
        }

        /// <summary>
        /// Coloca la empresa en la session de trabajo
        /// </summary>
        /// <param name="pDataIN">Arreglo de parametros</param>
        public void AsignaEmpresa(object pDataIN)
        {
            object[] pdata_in;
            try
            {
                pdata_in = (object[])pDataIN;
                // Sent on the current session channel. InicializaServer replays only the login, so
                // after a reconnect elsewhere in this class, this assignment is not repeated on
                // the new channel.
                this.com.AsignaEmpresa(pdata_in);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                throw new COMException(fex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (System.TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Ejecuta un sql por medio de arreglo de parametros entrada y salida
        /// </summary>
        /// <param name="pDataIN">Arreglo de parametros pasados, el 0 va el sql, el 1 puede venir vacio y el 2 en caso de modelo de datos</param>
        /// <param name="pDataOUT">Arreglo de parametros de salida, el 0 devuelve el dataset del resultado</param>
        /// <param name="pStError">Error que ocurrio en campo de txt de error</param>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pdata_in, pdata_out;
            int idevol;
            try
            {
                pdata_in = (object[])pDataIN;
                // On success the output array and error text come straight from the service.
                idevol = this.com.EjecutarSQL(pdata_in, out pdata_out, out pStError);
                pDataOUT = pdata_out;
                return idevol;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message );
            }
            catch (System.ServiceModel.CommunicationException fex)
            {
                // After a communication error the channel is rebuilt, the login is replayed, and
                // the statement is sent once more with the same input array.
                this.InicializaServer();
                pdata_in = (object[])pDataIN;
                idevol = this.com.EjecutarSQL(pdata_in, out pdata_out, out pStError);
                pDataOUT = pdata_out;
                return idevol;
            }
            catch (System.TimeoutException tex)
            {
               // A timeout reconnects for later calls but does not resend the statement.
               this.InicializaServer();
               throw new COMException(tex.GetType().FullName + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName +"  " + ex.Message);
            }
        }
            #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead
                // and any other state is closed normally. The cast relies on the proxy
                // implementing IClientChannel, as WCF channel proxies do.
                if ((this.com as System.ServiceModel.IClientChannel).State == System.ServiceModel.CommunicationState.Faulted)
                    (this.com as System.ServiceModel.IClientChannel).Abort();
                else
                    (this.com as System.ServiceModel.IClientChannel).Close();
            }
        }

        #endregion
    }
}
