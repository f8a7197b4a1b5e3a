/*
 * COM-visible contract for this component. Its methods take loosely typed object arguments, which
 * the implementing class casts to object arrays before forwarding them to a WCF service.
 * Set_Appserver must be called first, because it builds the channel that every other method uses.
 */
using System;
using System.Runtime.InteropServices;
using Midas;

namespace KBpRevenBD
{
    [ComVisible(true)]
    [Guid("EBAD3F28-0FA2-4CF7-9D79-7A5943B74CA7")]
	public interface IKBpReven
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
