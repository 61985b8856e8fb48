// Stands in for Spring.NET's LocalSessionFactoryObject (Spring.Data.NHibernate): a factory object
// whose product is the NHibernate ISessionFactory built from its properties:
//   HibernateProperties  NHibernate settings (dialect, connection.driver_class,
//                        connection.connection_string, ...);
//   DbProvider           when set, its ConnectionString is the connection string;
//   MappingAssemblies, EntityNamespace  the entity mapping: every concrete, non-nested class of
//                        EntityNamespace in those assemblies that NHibernate can create (it has a
//                        parameterless constructor), mapped by one convention (table =
//                        class name, column = property name, "Id" generated natively (a text one as uuid.hex), a property
//                        of a mapped class type is a many-to-one; a list of a mapped class is a
//                        one-to-many on the element's own reference back to the owner (or, for a
//                        tree, its ParentId), else a many-to-many through the table named by the
//                        two class names in order, with columns <Class>Id).
// GetCurrentSession() is served by SpringSessionContext (sessions bound by SessionScope).
using System;
using System.Collections;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using Spring.Data.Common;
using Spring.Objects.Factory;

namespace Spring.Data.NHibernate
{
    public class LocalSessionFactoryObject : IFactoryObject
    {
        private Configuration _configuration;
        private ISessionFactory _sessionFactory;

        public IDbProvider DbProvider { get; set; }

        public IDictionary HibernateProperties { get; set; } = new Hashtable();

        public string[] MappingAssemblies { get; set; } = new string[0];

        public string EntityNamespace { get; set; }

        private Configuration Configuration
        {
            get { return _configuration ?? (_configuration = BuildConfiguration()); }
        }

        public object GetObject()
        {
            return _sessionFactory ?? (_sessionFactory = Configuration.BuildSessionFactory());
        }

        /// <summary>Creates the missing tables and columns of the mapping (NHibernate SchemaUpdate).</summary>
        public void UpdateDatabaseSchema()
        {
            var update = new SchemaUpdate(Configuration);
            update.Execute(false, true);
            if (update.Exceptions.Count > 0)
            {
                var error = update.Exceptions[0];
                var dbError = error as DbException;
                throw new UncategorizedAdoException("UpdateDatabaseSchema", dbError == null ? null : dbError.ErrorCode.ToString(), error);
            }
        }

        private Configuration BuildConfiguration()
        {
            var configuration = new Configuration();
            foreach (DictionaryEntry property in HibernateProperties)
            {
                configuration.SetProperty((string)property.Key, (string)property.Value);
            }
            if (DbProvider != null)
            {
                configuration.SetProperty(global::NHibernate.Cfg.Environment.ConnectionString, DbProvider.ConnectionString);
            }
            configuration.SetProperty(global::NHibernate.Cfg.Environment.CurrentSessionContextClass, typeof(SpringSessionContext).AssemblyQualifiedName);

            var entities = MappingAssemblies
                .SelectMany(name => Assembly.Load(name).GetTypes())
                .Where(t => t.Namespace == EntityNamespace && t.IsClass && !t.IsAbstract && !t.IsNested && !t.IsGenericTypeDefinition
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                .ToList();
            var mapper = new ConventionModelMapper();
            mapper.IsEntity((type, declared) => entities.Contains(type));
            mapper.IsRootEntity((type, declared) => entities.Contains(type) && !entities.Contains(type.BaseType));
            mapper.BeforeMapClass += (inspector, type, map) => map.Id(id =>
            {
                if (type.GetProperty("Id")?.PropertyType == typeof(string)) { id.Generator(Generators.UUIDHex()); id.Length(32); }
                else id.Generator(Generators.Native);
            });
            // Text the code stores (notes, article bodies, mails) is often longer than the default
            // VARCHAR(255): a string property is a TEXT column.
            mapper.BeforeMapProperty += (inspector, member, map) =>
            {
                if ((member.LocalMember as PropertyInfo)?.PropertyType == typeof(string)) map.Length(65535);
            };
            Func<MemberInfo, Type> element = m =>
            {
                var type = (m as PropertyInfo)?.PropertyType;
                return type != null && type.IsGenericType && entities.Contains(type.GetGenericArguments()[0]) ? type.GetGenericArguments()[0] : null;
            };
            Func<Type, Type, PropertyInfo> back = (owner, item) =>
                item.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.PropertyType == owner) ?? (owner == item ? item.GetProperty("ParentId") : null);
            mapper.IsOneToMany((m, declared) => element(m) != null && back(m.ReflectedType, element(m)) != null);
            mapper.IsManyToMany((m, declared) => element(m) != null && back(m.ReflectedType, element(m)) == null);
            mapper.BeforeMapBag += (inspector, path, map) =>
            {
                var owner = path.LocalMember.ReflectedType;
                var item = element(path.LocalMember);
                if (item == null)
                {
                    // A list of values gets a table of its own per owner (Customer.ShareTo and
                    // Contacts.ShareTo would otherwise share one table with two required keys).
                    map.Table(owner.Name + path.LocalMember.Name);
                    return;
                }
                var reference = back(owner, item);
                if (reference != null)
                {
                    map.Key(k => { k.Column(reference.Name); k.ForeignKey("none"); });
                    map.Inverse(true);
                    return;
                }
                var names = new[] { owner.Name, item.Name }.OrderBy(n => n, StringComparer.Ordinal).ToArray();
                map.Table(names[0] + names[1]);
                map.Key(k => k.Column(owner.Name + "Id"));
                map.Inverse(owner != item && owner.Name == names[1] && item.GetProperties().Any(p => element(p) == owner));
            };
            mapper.BeforeMapManyToMany += (inspector, path, map) =>
                map.Column(element(path.LocalMember) == path.LocalMember.ReflectedType ? path.LocalMember.Name + "Id" : element(path.LocalMember).Name + "Id");
            configuration.AddMapping(mapper.CompileMappingFor(entities));
            return configuration;
        }
    }
}
