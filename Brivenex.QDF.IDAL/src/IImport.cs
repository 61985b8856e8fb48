/*
 * Declares the bulk-insert contract: copy a DataTable's rows into a named target table over the
 * caller's connection and transaction.
 */
using System.Data;

namespace Brivenex.QDF.IDAL
{
    /// <summary>
    /// 批量插入操作
    /// http://sqlbulkcopy.codeplex.com/
    /// http://data.uservoice.com/forums/72037/suggestions/1776277-implement-functionality-similar-to-sqlbulkcopy
    /// </summary>
    public interface IImport
    {
        void ImportTo(IDbConnection dbConn, IDbTransaction dbTransaction, DataTable dt, string targetTableName);
    }
}
