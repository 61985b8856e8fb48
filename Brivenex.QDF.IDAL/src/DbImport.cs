using System.Data;
using System.Linq;

namespace Brivenex.QDF.IDAL
{
    /// <summary>
    /// IImport through plain ADO.NET: one parameterised INSERT per row into targetTableName, the
    /// columns named after those of dt, on the caller's connection and transaction.
    /// </summary>
    public class DbImport : IImport
    {
        public void ImportTo(IDbConnection dbConn, IDbTransaction dbTransaction, DataTable dt, string targetTableName)
        {
            var columns = dt.Columns.Cast<DataColumn>().ToList();
            string sql = "INSERT INTO " + targetTableName + " (" + string.Join(", ", columns.Select(c => c.ColumnName))
                + ") VALUES (" + string.Join(", ", columns.Select(c => "@p" + c.Ordinal)) + ")";
            foreach (DataRow row in dt.Rows)
            {
                using (var command = dbConn.CreateCommand())
                {
                    command.Transaction = dbTransaction;
                    command.CommandText = sql;
                    foreach (var column in columns)
                    {
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + column.Ordinal;
                        parameter.Value = row[column];
                        command.Parameters.Add(parameter);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
