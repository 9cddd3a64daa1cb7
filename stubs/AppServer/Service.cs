// Stand-in for the application server's operations: one object per session, every answer computed
// from what the session sent; the providers' tables live in memory, shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPliduBD.ServiceReference;

namespace AppServer
{
    class Service : IKNmPliduWCF
    {
        static readonly Dictionary<string, List<object>> Tables = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();

        public bool LoggedIn { get; private set; }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(user))
            {
                pDataOUT = null;
                pStError = "Usuario requerido";
                return 1;
            }
            LoggedIn = true;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Tables)
            {
                if (!Tables.ContainsKey(ProviderName))
                    Tables[ProviderName] = new List<object>();
                Tables[ProviderName].AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (Tables)
            {
                ProviderParams[ProviderName] = Params;
                List<object> rows;
                if (!Tables.TryGetValue(ProviderName, out rows))
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray();
                RecsOut = records.Length;
                return records;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (Tables)
                return string.Join(",", Tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object value;
            lock (Tables)
                return ProviderParams.TryGetValue(ProviderName, out value) ? value : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            List<object> rows;
            lock (Tables)
                return Tables.TryGetValue(ProviderName, out rows) ? rows.FirstOrDefault(r => Equals(((object[])r)[0], ((object[])Row)[0])) : null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (Tables)
                ProviderParams[ProviderName] = Params;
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
            // The dispatcher prints the operation and its arguments.
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            // The dispatcher prints the operation and its arguments.
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo(pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo(pDataIn, out pDataOut, out pStError);
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo(pDataIn, out pDataOut, out pStError);
        }

        static int Echo(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }
    }
}
