// Plain stand-in for the application server, for running the bridge here: one instance a session,
// each answer computed from what the session sends; no database behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KBpRevenBD.ServiceReference;

namespace KBpRevenServer
{
    public class KBpRevenService : IKBpRevenWCF
    {
        /// <summary>
        /// User of the session's last good login; null until then.
        /// </summary>
        public string User;
        public object Company;
        private readonly List<string> providers = new List<string>();

        private string Use(string ProviderName)
        {
            if (!providers.Contains(ProviderName)) providers.Add(ProviderName);
            return ProviderName;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Use(ProviderName);
            ErrorCount = 0;
            return Delta;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return new object[] { User, Use(ProviderName), CommandText }.Concat(Params).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Use(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", providers);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { User, Use(ProviderName) };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Use(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            if (string.IsNullOrEmpty(CommandText)) throw new FaultException("Comando vacio");
            Use(ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN == null || pDataIN.Length == 0 ? "" : Convert.ToString(pDataIN[0]);
            pDataOUT = null;
            pStError = "Usuario requerido";
            if (user == "") return 1;
            User = user;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg)) throw new FaultException("Programa requerido");
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Company = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "SQL vacio";
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0]))) return 1;
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
