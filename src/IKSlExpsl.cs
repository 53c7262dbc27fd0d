/*
 * Declares the COM-visible contract, under a fixed GUID, that KSlExpsl implements for COM clients.
 * Apart from Set_Appserver, each method has a same-named operation in IKactusService that KSlExpsl
 * forwards to.
 */
using System;
using System.Runtime.InteropServices;

namespace KSlExpslBD
{
    [ComVisible(true)]
    [Guid("4155DBB5-A6DA-41AE-9BE9-5D80D930AF27")]
    public interface IKSlExpsl
    {
        /// <summary>
        /// Must be called before any other member, since it builds the channel the other calls go
        /// through.
        /// </summary>
        void Set_Appserver(String host, String port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int procesar(object pDataIn, out object pDataOut, out string Param3);

        int progreso(object pDataIn, out object pDataOut, out string pStError);


    }
}
