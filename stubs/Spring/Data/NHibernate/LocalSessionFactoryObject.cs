// Stands in for Spring.NET's LocalSessionFactoryObject (Spring.Data.NHibernate): a factory object
// whose product is the NHibernate ISessionFactory built from its properties:
//   HibernateProperties  NHibernate settings (dialect, connection.driver_class,
//                        connection.connection_string, ...);
//   DbProvider           when set, its ConnectionString is the connection string;
//   MappingAssemblies, EntityNamespace  the entity mapping: every concrete, non-nested class of
//                        EntityNamespace in those assemblies that NHibernate can create (it has a
//                        parameterless constructor), mapped by one convention (table =
//                        class name, a class deriving from another entity a joined subclass keyed
//                        by Id, column = property name, "Id" generated natively (a text one as uuid.hex), a property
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
            // An entity deriving from another is a joined subclass: its own table, keyed by the base record's Id.
            mapper.BeforeMapJoinedSubclass += (inspector, type, map) => map.Key(k => k.Column("Id"));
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
            // A reference and its id side by side (Parent and ParentId, Product and ProductId; an
            // archive's Post and PostionId) in one table (a joined subclass's own reference pairs only
            // with its own id) are one foreign key: the reference is read from the id's column, and
            // ReferenceIds writes whichever of the two the code set.
            Func<Type, Type> tableOf = t => entities.Contains(t) && entities.Contains(t.BaseType) ? t : null;
            Func<PropertyInfo, PropertyInfo> idOf = p =>
            {
                var id = p == null || !entities.Contains(p.PropertyType) ? null : p.ReflectedType.GetProperty(p.Name == "Post" ? "PostionId" : p.Name + "Id");
                return id != null && !entities.Contains(id.PropertyType) && tableOf(id.DeclaringType) == tableOf(p.DeclaringType) ? id : null;
            };
            var pairs = entities.ToDictionary(t => t, t => t.GetProperties().Where(p => idOf(p) != null).Select(p => Tuple.Create(p.Name, idOf(p).Name)).ToArray());
            mapper.BeforeMapManyToOne += (inspector, member, map) =>
            {
                var id = idOf(member.LocalMember as PropertyInfo);
                if (id == null) return;
                map.Column(id.Name);
                map.Insert(false);
                map.Update(false);
                map.ForeignKey("none");
                map.NotFound(NotFoundMode.Ignore);
            };
            var listener = new ReferenceIds(pairs);
            configuration.AppendListeners(global::NHibernate.Event.ListenerType.PreInsert, new global::NHibernate.Event.IPreInsertEventListener[] { listener });
            configuration.AppendListeners(global::NHibernate.Event.ListenerType.PreUpdate, new global::NHibernate.Event.IPreUpdateEventListener[] { listener });
            configuration.SetListeners(global::NHibernate.Event.ListenerType.FlushEntity, new global::NHibernate.Event.IFlushEntityEventListener[] { listener, new global::NHibernate.Event.Default.DefaultFlushEntityEventListener() });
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
                    // Loaded with its owner: a signed-in member's record outlives its session
                    // (a department's Parents are read from it).
                    map.Lazy(CollectionLazy.NoLazy);
                    return;
                }
                var reference = back(owner, item);
                if (reference != null)
                {
                    map.Key(k => { k.Column((idOf(reference) ?? reference).Name); k.ForeignKey("none"); });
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

    /// <summary>
    /// Before a record is written, the id of each reference/id pair takes the reference's id where the
    /// reference is set and the id is not, or where the id was not changed since the record was read
    /// (a reference cleared then clears the id); an id set by the code is kept.
    /// </summary>
    class ReferenceIds : global::NHibernate.Event.IPreInsertEventListener, global::NHibernate.Event.IPreUpdateEventListener, global::NHibernate.Event.IFlushEntityEventListener
    {
        private readonly System.Collections.Generic.Dictionary<Type, Tuple<string, string>[]> _pairs;

        public ReferenceIds(System.Collections.Generic.Dictionary<Type, Tuple<string, string>[]> pairs)
        {
            _pairs = pairs;
        }

        public bool OnPreInsert(global::NHibernate.Event.PreInsertEvent e)
        {
            Sync(e.Entity, e.Persister, e.State, null, e.Session);
            return false;
        }

        public bool OnPreUpdate(global::NHibernate.Event.PreUpdateEvent e)
        {
            Sync(e.Entity, e.Persister, e.State, e.OldState, e.Session);
            return false;
        }

        /// <summary>
        /// Before a loaded record is checked for changes: a reference the code changed (set to another
        /// record, or to none) while it left the id as loaded gives the id its new value.
        /// </summary>
        public void OnFlushEntity(global::NHibernate.Event.FlushEntityEvent e)
        {
            var loaded = e.EntityEntry.LoadedState;
            if (loaded == null || e.EntityEntry.Status != global::NHibernate.Engine.Status.Loaded) return;
            Sync(e.Entity, e.EntityEntry.Persister, e.EntityEntry.Persister.GetPropertyValues(e.Entity), loaded, e.Session);
        }

        public System.Threading.Tasks.Task OnFlushEntityAsync(global::NHibernate.Event.FlushEntityEvent e, System.Threading.CancellationToken token)
        {
            OnFlushEntity(e);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task<bool> OnPreInsertAsync(global::NHibernate.Event.PreInsertEvent e, System.Threading.CancellationToken token)
        {
            return System.Threading.Tasks.Task.FromResult(OnPreInsert(e));
        }

        public System.Threading.Tasks.Task<bool> OnPreUpdateAsync(global::NHibernate.Event.PreUpdateEvent e, System.Threading.CancellationToken token)
        {
            return System.Threading.Tasks.Task.FromResult(OnPreUpdate(e));
        }

        private void Sync(object entity, global::NHibernate.Persister.Entity.IEntityPersister persister, object[] state, object[] oldState, global::NHibernate.Event.IEventSource session)
        {
            Tuple<string, string>[] pairs;
            if (!_pairs.TryGetValue(persister.MappedClass, out pairs)) return;
            var names = persister.PropertyNames.ToList();
            foreach (var pair in pairs)
            {
                int reference = names.IndexOf(pair.Item1), id = names.IndexOf(pair.Item2);
                if (reference < 0 || id < 0) continue;
                // A reference the code cleared (it was loaded) leaves no id.
                bool cleared = state[reference] == null && oldState != null && oldState[reference] != null;
                if (state[reference] == null && !cleared) continue;
                var type = Nullable.GetUnderlyingType(persister.PropertyTypes[id].ReturnedClass) ?? persister.PropertyTypes[id].ReturnedClass;
                var value = cleared ? null : global::NHibernate.Engine.ForeignKeys.GetEntityIdentifierIfNotUnsaved(persister.EntityMetamodel.Properties[reference].Type is global::NHibernate.Type.EntityType entityType ? entityType.GetAssociatedEntityName() : null, state[reference], session.GetSessionImplementation());
                value = value == null ? (cleared && persister.PropertyTypes[id].ReturnedClass.IsValueType ? Activator.CreateInstance(persister.PropertyTypes[id].ReturnedClass) : null) : Convert.ChangeType(value, type);
                bool unset = state[id] == null || (type.IsValueType && state[id].Equals(Activator.CreateInstance(type)));
                if (Equals(state[id], value) || !(unset || (oldState != null && Equals(oldState[id], state[id])))) continue;
                state[id] = value;
                persister.SetPropertyValue(entity, id, value);
            }
        }
    }
}
