/*
 * Exposes a WCF service to COM clients: KBpPreve implements the COM-visible IKBpPreve interface
 * and the Midas IAppServer interface, and forwards each call to one shared channel held in com. On
 * the way it converts COM variants such as DBNull or single values into the object[] arrays the
 * channel contract takes. A caller must first call Set_Appserver to build the channel and then
 * ProgramLogin, whose input is kept so the class can rebuild the channel and log in again later.
 * Each method turns WCF errors into COMException; on communication or timeout errors some methods
 * reconnect through InicializaServer and repeat the call, some reconnect and still throw, and the
 * rest only throw. Dispose closes or aborts the channel.
 */
using System;
using System.Web;
using System.Runtime.InteropServices;
using Midas;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using KactusDiscovery;
using KBpPreveBD.ServiceReference;

namespace KBpPreveBD
{
    /// <summary>
    /// The fixed Guid and ComVisible let COM clients bind to this interface by identifier; the AS_
    /// members of IAppServer are not declared here and reach COM through the class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("CD52C17E-4F85-4DB0-84B4-B81A7B04FCA7")]
    public interface IKBpPreve
    {
        void Set_Appserver(String valueA, String valueB);

        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        // Reporte Salidas

        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);

        // Generar asientos
        int GenerarRMT(Object pDataIN);

        // Asigna empresa del usuario
        void AsignaEmpresa(Object pDataIN);

        // Ejecuta SQL
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// AutoDual makes COM generate a class interface with all public members, including the
    /// IAppServer ones, and the ProgId lets COM clients create the object by name.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true), ProgId("KBpPreveBD.KBpPreve")]
    [Guid("D5EC5E00-8D47-45C3-9D6B-736FDD46D376")]
    public class KBpPreve : IKBpPreve, Midas.IAppServer, IDisposable
    {

        #region Variables globales
        /// <summary>
        /// Channel to the service, null until Set_Appserver runs; every forwarding method calls
        /// through it inside its try, so a call before Set_Appserver fails with a
        /// NullReferenceException that the method's general catch turns into a COMException.
        /// </summary>
        IKBpPreveWCF com;
        /// <summary>
        /// g_data_in holds the last input given to ProgramLogin and is sent again on reconnect;
        /// g_data_out only receives the output of that reconnect login.
        /// </summary>
        object g_data_in, g_data_out;
        /// <summary>
        /// g_Txterror gets the error text of a reconnect login and becomes the message
        /// InicializaServer throws; g_servidor and g_puerto are the two values last given to
        /// Set_Appserver.
        /// </summary>
        String g_Txterror, g_servidor, g_puerto;
        /// <summary>
        /// Spanish text telling the user the inactivity time was exceeded and to log in again;
        /// several methods append it to the exception type name in place of the original message on
        /// timeout or communication errors.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// Creates no channel; Set_Appserver has to be called before any other member.
        /// </summary>
        public KBpPreve()
        {

        }
        #endregion

        #region Métodos Adicionales
        /// <summary>
        /// Rebuilds the channel with the saved endpoint values and logs in again with the saved
        /// login data. ProgramLogin answers 1 both when the server refuses the login and when its
        /// own call fails on the network, and this then throws with its text.
        /// </summary>
        private void InicializaServer()
        {
           // Uses the saved values, so it depends on Set_Appserver and ProgramLogin having run
           // before; rebuilding also aborts the current channel, which discards a faulted one.
           Set_Appserver(g_servidor, g_puerto);
           // A FaultException or other error inside ProgramLogin comes out as that method's
           // COMException rather than the one thrown here.
           if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
           {
               throw new COMException(g_Txterror);
           }
        }

        /// <summary>
        /// The values are stored before the channel is built so a later reconnect reuses them. The
        /// previous channel is aborted before it is replaced.
        /// </summary>
        public void Set_Appserver(String valueA, String valueB)
        {
            g_servidor = valueA;
            g_puerto = valueB;            
            // On the first call com is null and nothing is aborted; Abort drops the old channel
            // without waiting on the server, so it also works when that channel is faulted.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the wrapper's Channel is kept in com, and it is cast to IClientChannel
            // elsewhere for Abort, Close and State.
            ServiceWrapper<IKBpPreveWCF> wrappedClient = new ServiceWrapper<IKBpPreveWCF>(valueA,valueB);
            com = wrappedClient.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Abort is used on a faulted channel because Close on it throws; Close on an open channel
        /// waits for the session to end, and is followed by Abort when it fails or times out.
        /// </summary>
        public void Dispose()
        {
            // Nothing to release if Set_Appserver never ran.
            if (com != null)
            {
                // Clean up the client if Faulted.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    // Else try a clean close.
                    try
                    {
                        ((IClientChannel)com).Close();
                    }
                    catch (CommunicationException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                    catch (TimeoutException)
                    {
                        ((IClientChannel)com).Abort();
                    }
                }
            }
        }

        #endregion

        #region Implementación de Interfaces

       
        /// <summary>
        /// Reconnects on communication or timeout errors but does not send the delta again, since
        /// the server may already have applied it; the caller gets the error.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop passes as a Null variant
                // rather than an empty one.
                if (resultado == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return resultado;
                }
            }
            catch (FaultException e)                // FaultException
            {
                // FaultException derives from CommunicationException, so it must be caught first;
                // a fault sent by the server is reported with its own message and does not trigger
                // a reconnect.
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                // If the reconnect itself fails, its COMException reaches the caller instead of
                // this one.
                InicializaServer();     // Se re-inicializa la clase;
                throw new COMException(e.GetType().FullName + e.Message);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                InicializaServer();     // Se re-inicializa la clase;
                throw new COMException(e.GetType().FullName + e.Message);
            }
            catch (Exception e)                    // System.Exception
            {
                // The full type name is joined to the message with no separator, so a
                // NullReferenceException gives System.NullReferenceException followed directly by
                // its text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM callers may pass a null string; the channel gets an empty one instead.
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes an empty string, which the next step wraps, so the server receives {
            // "" }.
            if (Params is DBNull)
            {
                Params = "";
            }

            Object[] param;
            // The contract takes object[]; an array is passed as is and any other value is
            // wrapped, so Params = 5 goes out as { 5 } and null goes out as { null }.
            if (Params is Object[])
            {
                param = (object[])Params;
            }
            else
            {
                param = new Object[1];
                param[0] = Params;
            }

            try
            {
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The array the server returns through param is not handed back; on every
                // successful path the caller's Params ends as an empty string.
                Params = "";
                return resultado;
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                // Unlike AS_ApplyUpdates, the read is repeated once on the new channel; an
                // exception from this second call is not caught and reaches the caller without
                // being turned into a COMException.
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (TimeoutException e)              // TimeoutException
            {
                InicializaServer();     // Se re-inicializa la clase;
                Object resultado = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (Exception e)                    // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// DBNull becomes { "" }; any other value that is not object[] fails the cast, which comes
        /// before the try, so the caller gets the InvalidCastException itself.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            // OJO: Que feo; Pero no se me ocurre otra forma de ajustar.
            Object[] myData;
            if (Data is DBNull)
            {
                myData = new Object[1];
                myData[0] = "";
            }
            else
            {
                myData = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, myData);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                // Repeats the request once on the new channel; an error in this retry is not
                // wrapped.
                return com.AS_DataRequest(ProviderName, myData);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                // Timeouts do not reconnect here; the caller only gets the inactivity message
                // after the exception type name.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_DataRequest: a communication error reconnects and repeats the
        /// call once, a timeout reports the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Also follows AS_DataRequest; OwnerData is passed by ref on both the first call and the
        /// retry, so the server's value comes back to the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent as an object, so values that are not arrays go through unchanged, unlike
        /// AS_GetRecords and AS_DataRequest.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData are passed by ref, so the values the server returns replace
                // the caller's.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                // There is no reconnect either, so the broken channel stays in com until a method
                // that reconnects runs.
                throw new COMException(e.Message);      // No se reintenta para evitar problemas con transacciones.
            }
            catch (TimeoutException e)              // TimeoutException					
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }


        /// <summary>
        /// Also called by InicializaServer, which is why the input is saved first. Network errors
        /// return 1, as a refused login does, with the message in p_txtError instead of throwing.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is kept even when the cast below fails, in which case the general
                // catch throws a COMException with the cast's message.
                g_data_in = p_data_in;
                object[] myDataIn = (object[])p_data_in;
                // The same local is reused for the output array, which is handed back in
                // p_data_out.
                int resultado = com.ProgramLogin(myDataIn, out myDataIn, out p_txtError);
                p_data_out = myDataIn;
                return resultado;
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                // p_data_out gets a boxed 0 rather than an array, so a caller that gets 1 cannot
                // rely on p_data_out being an array.
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)              // TimeoutException
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)                     // System.Exception
            {
                // Unlike the other methods, only the message is kept, without the exception type
                // name.
                throw new COMException(e.Message);
            }

        }

        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] myData;
            // Same DBNull handling as AS_DataRequest, and the cast is also outside the try, so a
            // non-array input raises InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                myData = new Object[1];
                myData[0] = "";
            }
            else
            {
                myData = (object[])pDataIN;
            }
            try
            {
                // myData is reused for the output, so pDataOUT is the array the server returned.
                int resultado = com.Generic(myData, out myData);
                pDataOUT = myData;
                return resultado;
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                // Neither network error reconnects here; both report the inactivity message.
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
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
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                // From here on the methods put two spaces between the type name and the message.
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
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
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input becomes a COMException whose
                // text starts with System.InvalidCastException.
                object[] myArrPrograma = (object[])pArrPrograma;
                // The input array is sent and the same local receives the server's output array,
                // which becomes pDataOUT.
                com.BuscarPathProgramaArreglo(myArrPrograma, pStParams, pStTipUsua, pStCodUsua, out myArrPrograma);
                pDataOUT = myArrPrograma;
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                // As in BuscarPathProgramaArreglo, a failed cast is reported as a COMException;
                // the server's integer is returned unchanged.
                Object[] myDataIN = (object[])pDataIN;
                return com.GenerarRMT(myDataIN);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // Same cast and error pattern as GenerarRMT; nothing comes back from the server.
                object[] myDataIN = (object[])pDataIN;
                com.AsignaEmpresa(myDataIN);
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                throw new COMException(e.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Reconnects on communication or timeout errors but does not send the statement again,
        /// since it may already have run on the server; the caller gets the error.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                object[] myDataIn = (object[])pDataIN;
                // Both out values come only from a successful server call; every error path throws
                // instead of setting them.
                int resultado = com.EjecutarSQL(myDataIn, out myDataIn, out pStError);
                pDataOUT = myDataIn;
                return resultado;
            }
            catch (FaultException e)                // FaultException
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)        // CommunicationException
            {
                InicializaServer();     // Se re-inicializa la clase;
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            catch (TimeoutException e)              // TimeoutException
            {
                InicializaServer();     // Se re-inicializa la clase;
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
            catch (Exception e)                     // System.Exception
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

    }
}
