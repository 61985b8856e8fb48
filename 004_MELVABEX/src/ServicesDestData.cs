/*
 * Carries an id, a CId, a name, a title and an optional date as plain settable properties.
 */
using System;
using System.Web.Mvc;
using NHibernate;
using NHibernate.Transform;
using Brivenex.QDF.LinqToHqlProvider;
using MELVABEX.Models.Entity;
using MELVABEX.Utility;
using Spring.Context;

public class ServicesDestData
{
    public long Id { get; set; }
    public long CId { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Nullable, so a record may have no date.
    /// </summary>
    public DateTime? Date { get; set; }
}
