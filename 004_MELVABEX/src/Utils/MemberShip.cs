/*
 * Holds the signed-in user's identity for a session and answers permission questions from the
 * role-auth entries in Auths. Permission lookups filter Auths by the active role in CurrRole, so
 * SetCurrRole must pick a role from Current.Roles before a non-super-admin with Auths set is
 * checked. HasAuthorize decides access to a resource and, optionally, to one record's owner.
 * GetDataAuth and GetAuthUsers turn the role's data scope into a list of user ids, where null
 * means no restriction. HasAuthorize and GetAuthUsers treat IsSuperAdmin as unrestricted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELVABEX.Models.Entity;
using MELVABEX.Models.Exceptions;

namespace MELVABEX.Utils
{

    public class MemberShip
    {

        public User Current { get; set; }
        /// <summary>The id of the member's department (0 when none) and the member's account (ProductController.BillSaveHandlers).</summary>
        public long Group { get { return Current != null && Current.Group != null ? Current.Group.Id : 0; } }
        public string Account { get { return Current == null ? null : Current.Account; } }

        /// <summary>Ids of the current user's department and of the departments above it.</summary>
        public List<long> BelongDeptTree
        {
            get
            {
                // A new list is built on every read. It stays empty when there is no user or the
                // user has no department.
                var ids = new List<long>();
                var group = Current != null ? Current.Group : null;
                if (group != null)
                {
                    ids.Add(group.Id);
                    // The department's own id comes first, followed by the Parents ids in their
                    // stored order.
                    if (group.Parents != null) ids.AddRange(group.Parents);
                }
                return ids;
            }
        }

        public DateTime LoginDate { get; set; }

        public bool IsSuperAdmin { get; set; }

        public bool IsPwdLogin { get; set; }

        public IEnumerable<RoleAuths> Auths { get; set; }

        public Role CurrRole { get; set; }
        /// <summary>
        /// Read-only aliases of CurrRole and IsSuperAdmin.
        /// </summary>
        public Role Role { get { return CurrRole; } }
        public bool IsAdmin { get { return IsSuperAdmin; } }
        public static MemberShip GetMemberShip() { return MELVABEXSessionManager.Identity(); }

        /// <summary>
        /// Grants access when the active role has any entry whose Module or Auth equals resourceId.
        /// When data is positive, that entry's data scope must also cover the id. The default data
        /// of 0 skips the record check. With ThrowException, a denial raises MELVABEXException
        /// instead of returning false.
        /// </summary>
        public bool HasAuthorize(long resourceId = 0, long data = 0, AuthCheckBehavior behavior = AuthCheckBehavior.Return)
        {
            var hasAuthorize = false;

            if (IsSuperAdmin)
            {
                hasAuthorize = true;
            }
            else if (Auths != null)
            {
                // Requires CurrRole to be set whenever Auths is non-null and the user is not a
                // super admin.
                var roleId = CurrRole.Id;
                var roleAuths = Auths.Where(p =>
                {
                    return ((p.Module == resourceId || p.Auth == resourceId) &&
                                      p.Role == roleId);
                }).ToList();

                if (roleAuths != null && roleAuths.Count > 0)
                {
                    if (data <= 0)
                    {
                        hasAuthorize = true;
                    }
                    else
                    {
                        // Matching entries are tried in turn, and entries without a RoleDataAuth
                        // are skipped. The flag is reset for each entry, and the loop stops at the
                        // first entry that grants. Example: data 42 under MeAuth passes only when
                        // Current.Id is 42; under CustomAth it passes when 42 is in Users.
                        foreach (var roleAuth in roleAuths)
                        {
                            hasAuthorize = false;
                            if (roleAuth.RoleDataAuth == null)
                                continue;
                            if (roleAuth.RoleDataAuth.DataAuthModal == DataAuthModal.NoLimitAuth)
                            {
                                hasAuthorize = true;
                                break;
                            }
                            switch (roleAuth.RoleDataAuth.DataAuthModal)
                            {
                                case DataAuthModal.MeAuth:
                                    {
                                        var userId = Current.Id;
                                        hasAuthorize = userId.Equals(data);
                                        break;
                                    }
                                case DataAuthModal.CustomAth:
                                    {
                                        if (roleAuth.RoleDataAuth.Users == null)
                                            break;
                                        hasAuthorize = roleAuth.RoleDataAuth.Users.Contains(data);
                                        break;
                                    }
                            }
                            if (hasAuthorize)
                                break;
                        }
                    }
                }
            }
            if (!hasAuthorize)
            {
                if (behavior == AuthCheckBehavior.ThrowException)
                {
                    throw new MELVABEXException(MELVABEXErrorCode.NotAuthoriseMsg, "", null);
                }
            }
            return hasAuthorize;
        }

        /// <summary>The right on each of the records (MarketController.MarketManagement): all must pass.</summary>
        public bool HasAuthorize(long resourceId, IEnumerable<long> data, AuthCheckBehavior behavior = AuthCheckBehavior.Return)
        {
            // All stops at the first id that fails. Under ThrowException, that first failure
            // throws. An empty sequence returns true.
            return data.All(d => HasAuthorize(resourceId, d, behavior));
        }

        /// <summary>The member's own right of kind 1 (HR statistics), 2 (offers) or 3 (recipients)
        /// on the record dataId (HRController.ResultInjectors); keyword is the list's search word and doesn't change it.</summary>
        public bool SelfHasAuth(int kind, long? dataId, string keyword)
        {
            // The array order maps kind 1, 2 and 3 to these codes, and any other kind returns
            // false. A null dataId becomes 0, so only the resource-level right is checked.
            var codes = new[] { AuthCodeExtension.HRHRSTATIC, AuthCodeExtension.HRHROFFER, AuthCodeExtension.HRHRRECIP };
            if (kind < 1 || kind > codes.Length) return false;
            return HasAuthorize(codes[kind - 1], dataId ?? 0L, AuthCheckBehavior.Return);
        }

        /// <summary>
        /// get data authority of the resource
        /// return null without data auth
        /// </summary>
        /// <param name="resourceId"></param>
        /// <returns></returns>
        public RoleAuths GetDataAuth(long resourceId)
        {

            if (Auths == null)
                return null;
            var roleId = CurrRole.Id;
            // An action-level entry whose Auth equals resourceId is preferred. Failing that, a
            // module-wide entry with Auth 0 is used. Example: with no entry whose Auth is 9,
            // resourceId 9 still matches an entry with Module 9 and Auth 0.
            var auth = Auths.Where(p =>
            {
                return p.Auth == resourceId && p.Role == roleId;

            }).FirstOrDefault();

            if (auth == null)
            {
                auth = Auths.Where(p =>
                {
                    return p.Module == resourceId && p.Auth == 0 && p.Role == roleId;

                }).FirstOrDefault();
                if (auth == null)
                {
                    return null;
                }
            }
            return auth;

        }

        /// <summary>
        /// Returns null for no restriction in three cases: the user is a super admin, the input is
        /// null or empty, or any resource's scope is NoLimitAuth. Otherwise it returns the
        /// deduplicated union of Users across all resources. Example: [3,4] and [4,7] give [3,4,7].
        /// When no users are found, the list holds only the current user's id.
        /// </summary>
        public List<long> GetAuthUsers(List<long> resourceIds)
        {
            if (IsSuperAdmin)
            {
                return null;
            }
            if (resourceIds == null || resourceIds.Count == 0)
                return null;
            List<long> userIds = new List<long>();
            RoleAuths auth;

            foreach (var resourceId in resourceIds)
            {
                auth = GetDataAuth(resourceId);

                //无限
                if (auth != null && auth.RoleDataAuth != null && auth.RoleDataAuth.DataAuthModal == DataAuthModal.NoLimitAuth)
                    return null;

                if (auth != null && auth.RoleDataAuth != null && auth.RoleDataAuth.Users != null)
                {
                    userIds.AddRange(auth.RoleDataAuth.Users);
                }
            }
            if (userIds.Count > 0)
            {
                return userIds.Distinct().ToList();
            }
            userIds.Add(Current.Id);
            return userIds;
        }

        /// <summary>
        /// Single-resource form with the same null rule. Its list is not deduplicated, and it falls
        /// back to the current user's id when the scope names no users.
        /// </summary>
        public List<long> GetAuthUsers(long resourceId)
        {
            if (IsSuperAdmin)
            {
                return null;
            }
            List<long> userIds = new List<long>();
            var auth = GetDataAuth(resourceId);
            //无限
            if (auth != null && auth.RoleDataAuth != null && auth.RoleDataAuth.DataAuthModal == DataAuthModal.NoLimitAuth)
                return null;

            if (auth != null && auth.RoleDataAuth != null && auth.RoleDataAuth.Users != null)
            {
                userIds.AddRange(auth.RoleDataAuth.Users);
            }
            if (userIds.Count == 0)
                userIds.Add(Current.Id);
            return userIds;
        }

        /// <summary>
        /// Looks roleId up among Current.Roles. When there is no match it returns false and leaves
        /// CurrRole unchanged.
        /// </summary>
        public bool SetCurrRole(long roleId)
        {
            var role = Current.Roles.Where(r => r.Id.Equals(roleId)).FirstOrDefault();
            if (role == null)
                return false;
            CurrRole = role;
            return true;
        }

        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public static string TranslateProcess(string process)
        {
            return process;
        }

        public static string QueryFirstProject(long departmentId)
        {
            throw new NotSupportedException();
        }
    }
}
