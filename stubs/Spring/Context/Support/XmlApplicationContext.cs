// Stands in for Spring.NET's XmlApplicationContext (Spring.Core, Spring.Context.Support): reads
// object definitions from the Spring XML files among its paths, in Spring's plain format:
//   <objects>
//     <object id=".." type="Full.Type, Assembly" singleton="false">
//       <constructor-arg name|index=".." value=".."|ref=".."/>
//       <property name=".." value=".."|ref=".."/>   (or a child <value>, <ref object=".."/>,
//                                                   <list>, <dictionary><entry key value/>)
//     </object>
//     <alias name="id" alias="otherName"/>
//   </objects>
// Singletons (the default) are created on first use and kept; singleton="false" gives a new
// object on every call. Post-processors are created first and see every later object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Spring.Objects.Factory;
using Spring.Objects.Factory.Config;

namespace Spring.Context.Support
{
    public class XmlApplicationContext : IApplicationContext
    {
        private readonly Dictionary<string, XElement> _definitions = new Dictionary<string, XElement>();
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private readonly Dictionary<string, object> _singletons = new Dictionary<string, object>();
        private readonly List<IObjectPostProcessor> _postProcessors = new List<IObjectPostProcessor>();
        private readonly object _lock = new object();

        public XmlApplicationContext(params string[] configurationLocations)
        {
            foreach (var path in configurationLocations)
            {
                // A path that is not a file (a directory, a blank resource) is passed over.
                if (!File.Exists(path))
                {
                    continue;
                }
                foreach (var element in XDocument.Load(path).Root.Elements())
                {
                    if (element.Name.LocalName == "object")
                    {
                        _definitions[(string)element.Attribute("id")] = element;
                    }
                    else if (element.Name.LocalName == "alias")
                    {
                        _aliases[(string)element.Attribute("alias")] = (string)element.Attribute("name");
                    }
                }
            }
            var postProcessors = _definitions
                .Where(d => typeof(IObjectPostProcessor).IsAssignableFrom(ResolveType((string)d.Value.Attribute("type"))))
                .Select(d => (IObjectPostProcessor)GetObject(d.Key))
                .ToList();
            _postProcessors.AddRange(postProcessors);
        }

        public object GetObject(string name)
        {
            bool factoryItself = name.StartsWith("&");
            string id = Resolve(name);
            XElement definition;
            if (!_definitions.TryGetValue(id, out definition))
            {
                throw new KeyNotFoundException("No object named '" + name + "' is defined.");
            }
            lock (_lock)
            {
                object instance;
                if ((string)definition.Attribute("singleton") == "false")
                {
                    instance = CreateObject(id, definition);
                }
                else if (!_singletons.TryGetValue(id, out instance))
                {
                    instance = CreateObject(id, definition);
                    _singletons[id] = instance;
                }
                var factory = instance as IFactoryObject;
                return factory != null && !factoryItself ? factory.GetObject() : instance;
            }
        }

        public bool ContainsObject(string name)
        {
            return _definitions.ContainsKey(Resolve(name));
        }

        private string Resolve(string name)
        {
            string id = name.TrimStart('&');
            string target;
            return _aliases.TryGetValue(id, out target) ? target : id;
        }

        private object CreateObject(string id, XElement definition)
        {
            Type type = ResolveType((string)definition.Attribute("type"));
            var args = definition.Elements().Where(e => e.Name.LocalName == "constructor-arg").ToList();
            object instance;
            if (args.Count == 0)
            {
                instance = Activator.CreateInstance(type);
            }
            else
            {
                var constructor = type.GetConstructors().First(c => c.GetParameters().Length == args.Count);
                var parameters = constructor.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < args.Count; i++)
                {
                    var name = (string)args[i].Attribute("name");
                    var index = (string)args[i].Attribute("index");
                    int position = name != null ? Array.FindIndex(parameters, p => p.Name == name)
                        : index != null ? int.Parse(index) : i;
                    values[position] = ValueOf(args[i], parameters[position].ParameterType);
                }
                instance = constructor.Invoke(values);
            }
            foreach (var property in definition.Elements().Where(e => e.Name.LocalName == "property"))
            {
                var info = type.GetProperty((string)property.Attribute("name"));
                info.SetValue(instance, ValueOf(property, info.PropertyType));
            }
            foreach (var postProcessor in _postProcessors)
            {
                instance = postProcessor.PostProcessBeforeInitialization(instance, id);
            }
            foreach (var postProcessor in _postProcessors)
            {
                instance = postProcessor.PostProcessAfterInitialization(instance, id);
            }
            return instance;
        }

        private object ValueOf(XElement node, Type target)
        {
            string text;
            if ((text = (string)node.Attribute("ref")) != null)
            {
                return GetObject(text);
            }
            if ((text = (string)node.Attribute("value")) != null)
            {
                return Convert(text, target);
            }
            switch (node.Name.LocalName)
            {
                case "ref":
                    return GetObject((string)node.Attribute("object"));
                case "value":
                    return Convert(node.Value, target);
                case "list":
                    var elementType = target.IsArray ? target.GetElementType() : typeof(object);
                    var items = node.Elements().Select(item => ValueOf(item, elementType)).ToArray();
                    var list = Array.CreateInstance(elementType, items.Length);
                    Array.Copy(items, list, items.Length);
                    return list;
                case "dictionary":
                    var dictionary = new Hashtable();
                    foreach (var entry in node.Elements())
                    {
                        dictionary[(string)entry.Attribute("key")] = ValueOf(entry, typeof(string));
                    }
                    return dictionary;
                default:
                    return ValueOf(node.Elements().First(), target);
            }
        }

        private static object Convert(string text, Type target)
        {
            if (target == typeof(string) || target == typeof(object))
            {
                return text;
            }
            if (target == typeof(string[]))
            {
                return text.Split(',').Select(s => s.Trim()).ToArray();
            }
            if (target == typeof(Type))
            {
                return ResolveType(text);
            }
            return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
        }

        private static Type ResolveType(string typeName)
        {
            // "Full.Type, Assembly" first; a type whose assembly is named otherwise (Spring's own
            // assembly names) is looked up by its full name among the loaded assemblies.
            string fullName = typeName.Split(',')[0].Trim();
            var type = Type.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new TypeLoadException("Cannot resolve type '" + typeName + "'.");
            }
            return type;
        }
    }
}
