/*
 * Turns resume text, given as lines, into a DataPersonResume by running every concrete
 * IItemAnalyse class found in this assembly. Setting FullLines derives the joined text and its
 * character forms once. Analyse then creates fresh analysers by reflection, hands each one these
 * shared views, and lets each write its part into one resume object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using MELVABEX.Utility.ResumeTextAnalyse.AnalyseItem;
using MELVABEX.Utility.ResumeTextAnalyse.Design;
using System.Reflection;

namespace MELVABEX.Utility.ResumeTextAnalyse
{
    public class AnalyseResume
    {
        #region 属性... 
        private string _fullText;
        private char[] _fullChars;
        private string[] _fullLines;

        // 清除"所有的空格"后的char[]
        private char[] _partCharsClearupSpaceChar;
        // 清除"所有的空格"后的string
        private string _partTextClearupSpaceChar;

        public string[] FullLines
        {
            get
            {
                return _fullLines;
            }

            set
            {
                _fullLines = value;

                // 整行文本
                StringBuilder c = new StringBuilder();
                // Each line gets Environment.NewLine appended, including the last one, so
                // ["Name","Age"] becomes "Name\r\nAge\r\n" on Windows. The derived fields below
                // are rebuilt on every assignment.
                foreach (string line in value)
                {
                    c.AppendLine(line);
                }
                _fullText = c.ToString();


                // 整行文本的char[]
                _fullChars = _fullText.ToArray();
                // 整行文本的char[]，清除所有的空格，如 换行(\r)、空格( )、制表符(\t)
                _partCharsClearupSpaceChar = _fullChars.ClearupSpaceChar();
                // 整行文本，清除所有的空格，如 换行(\r)、空格( )、制表符(\t)
                _partTextClearupSpaceChar = new string(_partCharsClearupSpaceChar);
            }
        }
        #endregion

        #region 方法...
        public static IItemAnalyse[] CreateResumeAreas()
        {
            Type[] areaTypes = GetAreaTypes();
            IItemAnalyse[] areas = new IItemAnalyse[areaTypes.Length];
            for (int i = 0; i < areaTypes.Length; i++)
            {
                // Each discovered type needs a public parameterless constructor, because the
                // result of GetConstructor(Type.EmptyTypes) is invoked directly.
                areas[i] = (IItemAnalyse)areaTypes[i].GetConstructor(Type.EmptyTypes).Invoke(null);
            }

            return areas;
        }

        #region areaTypes 解析项类型
        private static Type[] areaTypes;

        public static Type[] GetAreaTypes()
        {
            // Only the first call scans the assembly; later calls return the cached array, so the
            // set of types stays fixed for the life of the process.
            if (areaTypes != null)
                return areaTypes;

            List<Type> areaTypesList = new List<Type>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            Type[] types = assembly.GetTypes();

            foreach (Type type in types)
            {
                if (!type.IsClass || type.IsAbstract)
                {
                    continue;
                }

                // Only non-abstract classes reach this check, and the interface is matched by its
                // simple name with case ignored.
                if (type.GetInterface(typeof(IItemAnalyse).Name, true) != null)
                {
                    areaTypesList.Add(type);
                }
            }
            areaTypes = areaTypesList.ToArray();

            return areaTypes;
        }

        #endregion

        /// <summary>
        /// FullLines must be assigned first; until then the text fields handed to the analysers are
        /// null.
        /// </summary>
        public DataPersonResume Analyse()
        {
            DataPersonResume resume = new DataPersonResume();
            // A new set of analysers is built on each call, in the order in which GetTypes listed
            // their types.
            IItemAnalyse[] areas = GetResumeAreas();

            foreach (IItemAnalyse area in areas)
            {
                try
                {
                    area.FullChars = _fullChars;
                    area.FullLines = _fullLines;
                    area.FullText = _fullText;
                    area.PartCharsClearupSpaceChar = _partCharsClearupSpaceChar;
                    area.PartTextClearupSpaceChar = _partTextClearupSpaceChar;

                    area.AnalyseTo(resume);
                }
                catch (Exception ex)
                {
                    // A failure in one analyser does not stop the others; its message is assigned
                    // to ErrorMessage, and a later failure assigns over it.
                    resume.ErrorMessage = ex.Message;
                }
            }

            return resume;
        }

        private IItemAnalyse[] GetResumeAreas()
        {
            IItemAnalyse[] areas = AnalyseResume.CreateResumeAreas();

            foreach (IItemAnalyse area in areas)
            {
                area.FullText = _fullText;
                area.FullLines = _fullLines;
                area.FullChars = _fullChars;
            }

            return areas;
        }
        #endregion

    };

}
