/*
 * Declares the WCF service contract the COM wrapper calls, with one operation per forwarding
 * method. Each Action and ReplyAction string names a SOAP message and must match the server's
 * contract exactly, or the call is not dispatched. SessionMode.Required makes the binding keep a
 * session, so all calls on one channel proxy belong to the same server session. That is why the
 * wrapper replays its login whenever it builds a new channel.
 */
namespace KNmExsalBD.ServiceReference {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmExsalWCF", SessionMode=global::System.ServiceModel.SessionMode.Required)]
    public interface IKNmExsalWCF {
        
        /// <summary>
        /// ServiceKnownType(object[]) lets parameters and results declared as object carry object
        /// arrays through serialization. Without it, the serializer rejects such values at runtime.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmExsalWCF/AS_ApplyUpdatesResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is declared here as ref object[], unlike the plain object on the COM side, so the
        /// wrapper must turn single values into an array before calling.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmExsalWCF/AS_GetRecordsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmExsalWCF/AS_DataRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmExsalWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_GetParams", ReplyAction="http://kactus/IKNmExsalWCF/AS_GetParamsResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmExsalWCF/AS_RowRequestResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        /// <summary>
        /// There is no return value, but the call still waits for a reply, because the ref values
        /// of Params and OwnerData come back in the response message.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AS_Execute", ReplyAction="http://kactus/IKNmExsalWCF/AS_ExecuteResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// The out array and the error text come back in the reply. The wrapper treats an integer
        /// result of 1 as a failed login.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/ProgramLogin", ReplyAction="http://kactus/IKNmExsalWCF/ProgramLoginResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/Generic", ReplyAction="http://kactus/IKNmExsalWCF/GenericResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns a plain DateTime, so this operation needs no known-type attribute.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmExsalWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmExsalWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmExsalWCF/BuscarPathProgramaArregloResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/GenerarRMT", ReplyAction="http://kactus/IKNmExsalWCF/GenerarRMTResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmExsalWCF/AsignaEmpresaResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Like ProgramLogin, returns an integer code together with an out array and error text,
        /// all carried back in the reply message.
        /// </summary>
        [global::System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmExsalWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmExsalWCF/EjecutarSQLResponse")]
        [global::System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
