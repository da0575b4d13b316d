// Stand-in for the product's application server, the WCF service IKNmFocomWCF, which can't be had here.
// Its data is an in-memory SQLite database; a data packet is a byte[] of UTF-8 text: the column names
// on the first line, then one line a row, values separated by tabs (null as empty).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmFocomBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmFocomWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmFocom : IKNmFocomWCF
    {
        static readonly SqliteConnection g_conexion = CrearBase();

        string g_usuario, g_empresa;

        #region Servidor

        static void Main(string[] args)
        {
            ServiceHost lHost = AbrirServidor(args.Length > 0 ? int.Parse(args[0]) : 8090);
            Console.WriteLine("KNmFocomWCF: " + lHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost AbrirServidor(int pPuerto)
        {
            ServiceHost lHost = new ServiceHost(typeof(ServidorKNmFocom));
            lHost.AddServiceEndpoint(typeof(IKNmFocomWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + pPuerto + "/KNmFocomWCF");
            lHost.Open();
            return lHost;
        }

        static SqliteConnection CrearBase()
        {
            SqliteConnection lConexion = new SqliteConnection("Data Source=:memory:");
            lConexion.Open();
            new SqliteCommand("create table SALIDAS (COD_PROG, USUARIO, EMPRESA, FECHA); create table PROGRAMAS (COD_PROG, PATH); create table RMT (USUARIO, EMPRESA, DATOS)", lConexion).ExecuteNonQuery();
            return lConexion;
        }

        /// <summary>
        /// Ejecuta pSql con sus parámetros ?; el primer elemento tiene los nombres de las columnas, luego uno por fila.
        /// </summary>
        List<object[]> Consultar(string pSql, params object[] pParams)
        {
            Validar();
            lock (g_conexion)
            {
                try
                {
                    using (SqliteCommand lComando = new SqliteCommand(pSql, g_conexion))
                    {
                        foreach (object lParam in pParams)
                            lComando.Parameters.Add(new SqliteParameter { Value = lParam });
                        using (SqliteDataReader lLector = lComando.ExecuteReader())
                        {
                            List<object[]> lFilas = new List<object[]> { new object[lLector.FieldCount] };
                            for (int i = 0; i < lLector.FieldCount; i++)
                                lFilas[0][i] = lLector.GetName(i);
                            while (lLector.Read())
                                lFilas.Add(Enumerable.Range(0, lLector.FieldCount).Select(i => lLector.IsDBNull(i) ? null : lLector.GetValue(i)).ToArray());
                            return lFilas;
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw new FaultException(ex.Message);
                }
            }
        }

        void Validar()
        {
            if (g_usuario == null)
                throw new FaultException("Sesión no iniciada");
        }

        static byte[] Paquete(IEnumerable<object[]> pFilas)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", pFilas.Select(f => string.Join("\t", f.Select(Convert.ToString)))));
        }

        static string[][] LeerPaquete(object pPaquete)
        {
            return Encoding.UTF8.GetString((byte[])pPaquete).Split('\n').Select(l => l.Split('\t')).ToArray();
        }

        #endregion

        #region IKNmFocomWCF Members

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = "";
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o clave inválidos";
                return 1;
            }
            g_usuario = (string)pDataIN[0];
            pDataOUT = new object[] { g_usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Validar();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Validar();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Validar();
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("insert into SALIDAS values (?, ?, ?, ?)", pStCodProg, g_usuario, g_empresa, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => Consultar("select PATH from PROGRAMAS where COD_PROG = ?", p).Skip(1).Select(f => Convert.ToString(f[0])).FirstOrDefault() ?? "").ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Consultar("insert into RMT values (?, ?, ?); select last_insert_rowid()", g_usuario, g_empresa, string.Join("\t", pDataIN))[1][0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Validar();
            pDataOUT = new object[0];
            pStError = "";
            try
            {
                pDataOUT = Consultar((string)pDataIN[0]).Skip(1).ToArray<object>();
                return 0;
            }
            catch (FaultException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        #endregion

        #region IAppServer Members

        public object AS_GetProviderNames()
        {
            return string.Join("\t", Consultar("select name from sqlite_master where type = 'table' order by name").Skip(1).Select(f => f[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> lFilas = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText);
            if (Count >= 0)
                lFilas = lFilas.Take(Count + 1).ToList();
            RecsOut = lFilas.Count - 1;
            return Paquete(lFilas);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string[][] lDelta = LeerPaquete(Delta);
            List<object[]> lErrores = new List<object[]> { new object[] { "ERROR" } };
            foreach (string[] lFila in lDelta.Skip(1))
            {
                try
                {
                    Consultar("insert into " + ProviderName + " (" + string.Join(", ", lDelta[0]) + ") values (" + string.Join(", ", lFila.Select(v => "?")) + ")", lFila);
                }
                catch (FaultException ex)
                {
                    lErrores.Add(new object[] { ex.Message });
                }
            }
            ErrorCount = lErrores.Count - 1;
            return ErrorCount == 0 ? null : Paquete(lErrores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(Consultar("select * from " + ProviderName + " limit 0"));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string[][] lRow = LeerPaquete(Row);
            return Paquete(Consultar("select * from " + ProviderName + " where " + string.Join(" and ", lRow[0].Select(c => c + " = ?")), lRow[1]));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Validar();
            return string.Join("\t", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText);
        }

        #endregion
    }
}
