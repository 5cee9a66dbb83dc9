// Stand-in for the application server's service: answers every operation of IKBpPreveWCF from
// one in-memory SQLite database, where a provider name is a table name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KBpPreveBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KBpPreveWCFServicio : IKBpPreveWCF
    {
        /// <summary>
        /// Opened by Program for the whole run and shared by every session, one call at a time.
        /// </summary>
        public static SqliteConnection Conexion;

        string usuario, empresa;

        #region Métodos Adicionales
        void VerificarSesion()
        {
            if (usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
        }

        static string Nombre(string identificador)
        {
            return "\"" + identificador.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// The values go in as @p0, @p1, … in order.
        /// </summary>
        static SqliteCommand Comando(string sql, IEnumerable<object> valores)
        {
            SqliteCommand comando = Conexion.CreateCommand();
            comando.CommandText = sql;
            foreach (object valor in valores ?? new object[0])
            {
                comando.Parameters.AddWithValue("@p" + comando.Parameters.Count, valor);
            }
            return comando;
        }

        static object Valor(object valor)
        {
            return valor is DBNull ? null : valor;
        }

        /// <summary>
        /// The rows as object[] of object[]; at most maximo of them unless it is negative.
        /// </summary>
        static object[] Filas(string sql, IEnumerable<object> valores, int maximo)
        {
            List<object> filas = new List<object>();
            lock (Conexion)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                using (SqliteDataReader lector = comando.ExecuteReader())
                {
                    while ((maximo < 0 || filas.Count < maximo) && lector.Read())
                    {
                        object[] fila = new object[lector.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                        {
                            fila[i] = Valor(lector.GetValue(i));
                        }
                        filas.Add(fila);
                    }
                }
            }
            return filas.ToArray();
        }

        static object Escalar(string sql, IEnumerable<object> valores)
        {
            lock (Conexion)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                {
                    return Valor(comando.ExecuteScalar());
                }
            }
        }

        static int Ejecutar(string sql, IEnumerable<object> valores)
        {
            lock (Conexion)
            {
                using (SqliteCommand comando = Comando(sql, valores))
                {
                    return comando.ExecuteNonQuery();
                }
            }
        }

        static object[] Columnas(string ProviderName)
        {
            return Filas("SELECT name FROM pragma_table_info(@p0) ORDER BY cid", new object[] { ProviderName }, -1).Select(f => ((object[])f)[0]).ToArray();
        }
        #endregion

        #region Implementación de Interfaces
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            VerificarSesion();
            List<object> mensajes = new List<object>();
            ErrorCount = 0;
            foreach (object[] fila in (object[])Delta)
            {
                if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                {
                    break;
                }
                string marcas = string.Join(", ", fila.Select((v, i) => "@p" + i));
                try
                {
                    Ejecutar("INSERT INTO " + Nombre(ProviderName) + " VALUES (" + marcas + ")", fila);
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    mensajes.Add(e.Message);
                }
            }
            return ErrorCount == 0 ? null : mensajes.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            VerificarSesion();
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + Nombre(ProviderName) : CommandText;
            object[] filas = Filas(sql, Params, Count);
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            VerificarSesion();
            return Escalar((string)Data[0], Data.Skip(1));
        }

        public object AS_GetProviderNames()
        {
            VerificarSesion();
            return Filas("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null, -1).Select(f => ((object[])f)[0]).ToArray();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            VerificarSesion();
            return Columnas(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            VerificarSesion();
            string primera = (string)Columnas(ProviderName)[0];
            return Filas("SELECT * FROM " + Nombre(ProviderName) + " WHERE " + Nombre(primera) + " = @p0", new object[] { Row }, -1);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            VerificarSesion();
            Params = Ejecutar(CommandText, Params as object[] ?? new object[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length < 2 || string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            VerificarSesion();
            Ejecutar("INSERT INTO SALIDAS (COD_PROG, USUARIO, FECHA) VALUES (@p0, @p1, @p2)", new object[] { pStCodProg, usuario, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            VerificarSesion();
            pDataOUT = pArrPrograma.Select(codigo => Escalar("SELECT PATH FROM PROGRAMAS WHERE COD_PROG = @p0", new object[] { codigo }) ?? "").ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            VerificarSesion();
            foreach (object rmt in pDataIN)
            {
                Ejecutar("INSERT INTO ASIENTOS (RMT, EMPRESA) VALUES (@p0, @p1)", new object[] { rmt, empresa });
            }
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            VerificarSesion();
            empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            VerificarSesion();
            try
            {
                pDataOUT = Filas((string)pDataIN[0], pDataIN.Skip(1), -1);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
        #endregion
    }
}
