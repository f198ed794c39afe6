/*
 * COM-visible contract, with its own GUID, for the bridge's own methods. Arguments are typed as
 * object so COM clients can pass arrays as variants, and the implementing class casts them to
 * object[] for the service. Set_Appserver must be called first, because it creates the channel
 * that the other members use.
 */
using System;
using System.Runtime.InteropServices;

namespace AppServerBridge
{
    [ComVisible(true)]
    [Guid("FA6EDB7B-D15C-4F3E-89A7-9DB6AA0D31E7")]
    public interface IAppServerComBridge
    {
        void Set_Appserver(String host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
}
