using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELVABEX.Controllers
{
    /// <summary>The record reads and the survey save MarketController.MarketSurveys calls (HQL conditions over the entity T, its alias o).</summary>
    public partial class MarketController
    {
        private readonly DictionaryDataService _dictionaryDataService = new DictionaryDataService();

        private static Brivenex.QDF.IDAL.IRepository SurveyRepository
        {
            get { return MELVABEXAppContext.GetQueryFactory().NRepository; }
        }

        private T Get<T>(long id) where T : class
        {
            return SurveyRepository.FindById(typeof(T), id) as T;
        }

        /// <summary>The records of T matching the condition (entityName is the other schema's name of T and not read); only the values the condition names are bound.</summary>
        private List<T> EntityList<T>(string entityName, string where = "", params FV[] values)
        {
            return EntityList<T>(entityName, 0, 0, where, values);
        }

        private List<T> EntityList<T>(string entityName, int max, int first, string where, params FV[] values)
        {
            var session = ((Brivenex.QDF.IDAL.Repository)SurveyRepository).SessionFactory.GetCurrentSession();
            var query = session.CreateQuery("from " + typeof(T).Name + " o where 1=1 " + where);
            foreach (var value in values.Where(v => query.NamedParameters.Contains(v.Name)))
                query.SetParameter(value.Name, value.Value);
            if (max > 0)
                query.SetFirstResult(first).SetMaxResults(max);
            return query.List<T>().ToList();
        }

        /// <summary>A page of T's records matching the condition, sorted by the pager's column (none: all records).</summary>
        private PageViewer<T> EntityPageViewer<T>(string entityName, Pager pager, string where, string param)
        {
            var viewer = new PageViewer<T> { page = 1, total = EntityList<T>(entityName, where).Count };
            if (pager == null)
            {
                viewer.rows = EntityList<T>(entityName, where);
                return viewer;
            }
            viewer.page = Math.Max(pager.CurrentPage, 1);
            var order = pager.SortName != null && Regex.IsMatch(pager.SortName, "^[A-Za-z_][A-Za-z0-9_.]*$")
                ? " order by o." + pager.SortName + ("desc".Equals(pager.SortOrder, StringComparison.OrdinalIgnoreCase) ? " desc" : " asc") : "";
            viewer.rows = EntityList<T>(entityName, pager.PagerSize, (viewer.page - 1) * pager.PagerSize, where + order);
            return viewer;
        }

        private PageViewer<T> EntityPageViewer<T>(string entityName, string param)
        {
            var pagination = string.IsNullOrEmpty(param) ? null : JsonConvert.DeserializeObject<Pagination>(param);
            var pager = pagination == null ? null : new Pager { SortName = pagination.sortname, SortOrder = pagination.sortorder, CurrentPage = pagination.page, PagerSize = pagination.rp };
            return EntityPageViewer<T>(entityName, pager, "", param);
        }

        /// <summary>Saves the market survey the posted fields give (a linked record by its id); the result's handlers write it.</summary>
        private void Create(string param, MemberShip m, SysActionResult result)
        {
            var survey = new MarketSurvey();
            foreach (var field in JObject.Parse(param).Properties())
            {
                var prop = typeof(MarketSurvey).GetProperty(field.Name);
                if (prop == null || !prop.CanWrite || field.Value.Type == JTokenType.Null) continue;
                prop.SetValue(survey, typeof(Basic<long>).IsAssignableFrom(prop.PropertyType)
                    ? SurveyRepository.FindById(prop.PropertyType, field.Value.ToObject<long>())
                    : field.Value.ToObject(prop.PropertyType));
            }
            survey.AddBy = m == null ? null : m.Current;
            survey.AddTime = DateTime.Now;
            // The save and the answer's handlers are one change: a failure of either leaves no survey.
            ((Brivenex.QDF.IDAL.Repository)SurveyRepository).Write(session =>
            {
                SurveyRepository.Save(survey);
                result.Result = true;
                result.Data = result.Represent(survey);
                return survey;
            });
        }

        private void Create(string param, SysActionResult result)
        {
            Create(param, MELVABEXSessionManager.Identity(), result);
        }
    }
}
