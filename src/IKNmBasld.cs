/*
 * Declares the COM-visible contract, under a fixed GUID, that KNmBasld implements for COM clients.
 * It covers setting the server endpoint, logging in, and forwarding calls whose data arrive as
 * plain object values, which the implementation casts to arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmBasldBD
{
    [ComVisible(true)]
    [Guid("A2E8E7F5-EA8C-45E5-B81F-D414056C350D")]
    public interface IKNmBasld
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
