/*
 * COM interface, with a fixed IID, for the non-provider operations of KNmExsal. Its arguments are
 * typed object so COM callers can pass variants, which the class converts to object[] before
 * forwarding them.
 */
using System;

using System.Runtime.InteropServices;



namespace KNmExsalBD
{
    [ComVisible(true)]
    [Guid("98DA25B1-7A48-4717-8C58-4209A996EC41")]
    public interface IKNmExsal
    {

      void Set_Appserver(string pStMaquina, string pStInstancia);
      int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
      int Generic(object pDataIN, out object pDataOUT);
      DateTime BuscarFechaServidor();
      void ActualizarSalidas(string pStCodProg);
      void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
      int GenerarRMT(object pDataIN);
      void AsignaEmpresa(object pDataIN);
      int  EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    
     
    }
}
