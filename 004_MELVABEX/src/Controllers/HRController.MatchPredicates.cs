/*
 * Supplies id-matching predicates and handlers that shape how entities are written to JSON.
 * ValueIdMatch holds parse event args and compares an entity's Id with the number in args.Val.
 * EmployeeIdMatch reads its id list through a ValueIdMatch held as scope, so that scope must be
 * set first. EmployeeFilterScope tests group ancestry against groupid and, once AttachParsers has
 * run on a SysActionResult, writes groups, roles and users in a reduced form and adds permission
 * flags from memberShip. The remaining scope classes each carry a single value.
 */
using MELVABEX.Models.Entity;
using MELVABEX.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MELVABEX.Controllers
{
	public partial class HRController : BaseController
    {

        private sealed partial class DepartmentParseScope
        {
            /// <summary>
            /// All eleven predicates share one body: args.Val is turned to text and parsed as a
            /// long on every call, so a Val of 42 or "42" matches only the entity with Id 42. A
            /// non-numeric value makes long.Parse throw FormatException, and a null args or Val
            /// throws NullReferenceException.
            /// </summary>
            internal sealed class ValueIdMatch
            {
                public object outer;

                /// <summary>
                /// Must be assigned before any predicate runs. Val is read fresh on each call, so
                /// changing it changes what later calls match.
                /// </summary>
                public ParsePropEventArgs args;

                public bool IsValueUser1(User w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueUser2(User w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueUser3(User w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueUser4(User w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueUser5(User w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData1(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData2(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData3(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData4(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData5(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }

                public bool IsValueData6(DictionaryData w)
                {
                    return w.Id == long.Parse(this.args.Val.ToString());
                }
            }

            /// <summary>
            /// Matches users whose id is one of the ids in the scope's args.Val, the list eIds joins;
            /// ids are compared whole, so with ids 12 and 30 only users 12 and 30 match.
            /// </summary>
            internal sealed class EmployeeIdMatch
            {
                public object outer;

                public object scope;

                public string eIds;

                /// <summary>
                /// An empty list matches no user.
                /// </summary>
                public bool IsListedUser(User w)
                {
                    // The list is taken from the scope object on each call, not from eIds. The
                    // double cast throws InvalidCastException unless scope is a ValueIdMatch and
                    // its args.Val is a List<long>.
                    return ((List<long>)((ValueIdMatch)this.scope).args.Val).Contains(w.Id);
                }
            }
        }

        private sealed class TrainPlanScope
        {
            public long trainplanid;
        }

        private sealed class DeleteScope
        {
            public List<long> deleteIds;
        }

        private sealed class TrainedRecordScope
        {
            public TrainedRecord model;
        }

        private sealed partial class EmployeeFilterScope
        {
            /// <summary>
            /// Source of the permission flags ParseEntity adds. It must be set before the handlers
            /// run, because ParseEntity dereferences it whenever PropName matches either flagged
            /// property.
            /// </summary>
            public MemberShip memberShip;

            public string keyword;

            public long? id;

            public long? edu;

            public long? marry;

            public long? status;

            public long? sex;

            public long? employeeid;

            public long? groupid;

            /// <summary>
            /// True only when groupid occurs in the group's Parents; a group with null Parents
            /// never matches. groupid must have a value, since .Value throws
            /// InvalidOperationException when it is null.
            /// </summary>
            public bool IsChildOfGroup(Group g)
            {
                return g.Parents != null && g.Parents.Contains(this.groupid.Value);
            }

            /// <summary>
            /// Subscribes the instance ParseEntity, which needs memberShip, and the static
            /// ParseProp. Each call adds another pair of subscriptions, so attaching twice makes
            /// both handlers run twice per event.
            /// </summary>
            public void AttachParsers(SysActionResult ret)
            {
                ret.OnParseEntity += this.ParseEntity;
                ret.OnParseProp += ParseProp;
            }

            /// <summary>
            /// Group and Role entities are written as name plus id and marked handled. The PropName
            /// checks below run for every entity type. JObject.Add throws ArgumentException if a
            /// key already exists on the object, so each key may be added only once per JObject.
            /// </summary>
            public void ParseEntity(object sender, ParseEntityEventArgs args)
            {
                Group group = args.Entity as Group;
                if (group != null)
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (string)group.Name);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), group.Id);
                    // The entity is marked handled after the name and id have been added.
                    args.Handled = true;
                }

                Role role = args.Entity as Role;
                if (role != null)
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (string)role.Name);
                    // A Role's id goes under a different key from the one a Group's id uses.
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(111198), role.Id);
                    args.Handled = true;
                }

                User user = args.Entity as User;
                if (user != null)
                {
                    // Clears Roles on the User object itself, not only in its output, and leaves
                    // Handled unchanged.
                    user.Roles = null;
                }

                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(89878))
                {
                    // Both branches add the HasAuthorize result for 6050104 under the same key,
                    // alongside one branch-specific flag for 6050102 or 6050103. Each flag is the
                    // boolean HasAuthorize returns with 0L as its second argument.
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(20014), this.memberShip.HasAuthorize(6050102L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), this.memberShip.HasAuthorize(6050104L, 0L, AuthCheckBehavior.Return));
                }

                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(37638))
                {
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19932), this.memberShip.HasAuthorize(6050103L, 0L, AuthCheckBehavior.Return));
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(19944), this.memberShip.HasAuthorize(6050104L, 0L, AuthCheckBehavior.Return));
                }
            }

            /// <summary>
            /// Static, so it uses nothing from the scope. Each branch decides one property by name,
            /// and a property matching no branch returns with Handled unchanged.
            /// </summary>
            private static void ParseProp(object sender, ParsePropEventArgs args)
            {
                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(111206))
                {
                    // Marked handled without writing anything to JObject, so this property adds no
                    // output here.
                    args.Handled = true;
                    return;
                }

                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(111220) && args.Entity is User)
                {
                    // A null value, or one whose text is empty, returns without setting Handled.
                    // Any other value is cast to Role, which throws InvalidCastException if it
                    // isn't one.
                    if (args.Val == null || string.IsNullOrEmpty(args.Val.ToString()))
                    {
                        return;
                    }
                    Role role = (Role)args.Val;
                    JObject roleJson = new JObject();
                    roleJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), role.Id);
                    roleJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (string)role.Name);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(111220), roleJson);
                    args.Handled = true;
                    return;
                }

                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2680))
                {
                    Group group = args.Val as Group;
                    // A value that isn't a Group, null included, returns without setting Handled.
                    if (group == null)
                    {
                        return;
                    }
                    JObject groupJson = new JObject();
                    groupJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2646), (string)group.Name);
                    groupJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), group.Id);
                    args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2680), groupJson);
                    args.Handled = true;
                    return;
                }

                if (args.PropName == e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854))
                {
                    User user = args.Val as User;
                    if (user != null)
                    {
                        JObject userJson = new JObject();
                        userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2728), (string)user.FullName);
                        userJson.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2658), user.Id);
                        args.JObject.Add(e9CfQtWSpHKQRefoYV.e8Q9fCe5Zu4VSjVMpx.e3XFFWhjQ(2854), userJson);
                    }
                    // Set even when the value isn't a User, so a null or other value ends handled
                    // with nothing written.
                    args.Handled = true;
                }
            }
        }

	}
}
