/*
 * Declares the COM-visible contract, under a fixed interface GUID, that KNmRrece implements. It
 * lets COM clients reach the login, generic request, server date, SQL execution and related
 * operations, which the class forwards to a remote service.
 */
using System.Runtime.InteropServices;
namespace KNmRreceBD
{
    [ComVisible(true)]
    [Guid("E783234F-C738-4912-862B-3EBC872F92E4")]
    public interface IKNmRrece
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
