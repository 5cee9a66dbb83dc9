/*
 * Declares the WCF service contract the COM class forwards to: one operation per public method of
 * KBpPreve, each mapped to an action name and a reply action. SessionMode.Required makes every
 * channel built on it carry a session, so a rebuilt channel starts a new session, after which the
 * client logs in again. Arrays travel as object[], which is declared as a known type so
 * object-typed parameters and results can carry arrays through serialization.
 */
namespace KBpPreveBD.ServiceReference {
    using System;
    
    
    /// <summary>
    /// The attribute marks the interface as generated by the WCF service reference tool;
    /// ConfigurationName is the name a client endpoint in configuration uses to select this
    /// contract.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBpPreveWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBpPreveWCF {
        
        /// <summary>
        /// The Action and ReplyAction names must match the server's; changing one here without the
        /// server breaks dispatch of that operation.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBpPreveWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here while the COM side takes object, which is why KBpPreve wraps
        /// single values before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_GetRecords", ReplyAction="http://kactus/IKBpPreveWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        /// <summary>
        /// Data is object[] as well; KBpPreve.AS_DataRequest converts DBNull to { "" } before
        /// calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_DataRequest", ReplyAction="http://kactus/IKBpPreveWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBpPreveWCF/AS_GetProviderNamesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_GetParams", ReplyAction="http://kactus/IKBpPreveWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_RowRequest", ReplyAction="http://kactus/IKBpPreveWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// AS_Execute keeps Params as object, unlike AS_GetRecords, so its values pass through
        /// KBpPreve unconverted.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AS_Execute", ReplyAction="http://kactus/IKBpPreveWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The output array and the error text come back as separate out values; the client treats
        /// a result of 1 as a failed login when reconnecting.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/ProgramLogin", ReplyAction="http://kactus/IKBpPreveWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/Generic", ReplyAction="http://kactus/IKBpPreveWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// BuscarFechaServidor and ActualizarSalidas carry no ServiceKnownType: their parameters
        /// and result are DateTime or string, with no object-typed value that could hold an array.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBpPreveWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBpPreveWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBpPreveWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/GenerarRMT", ReplyAction="http://kactus/IKBpPreveWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBpPreveWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// The result and the output array are both returned; KBpPreve does not repeat this call
        /// after a reconnect.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBpPreveWCF/EjecutarSQL", ReplyAction="http://kactus/IKBpPreveWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
