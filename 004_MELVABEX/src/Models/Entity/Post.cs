using System;
using System.Collections.Generic;

namespace MELVABEX.Models.Entity
{
    public class Post : Basic<long>
    {
        public virtual string Name { get; set; }
        public virtual int Sort { get; set; }
        public virtual int? NumberOfPeoples { get; set; }
        public virtual string SalaryLevel { get; set; }
        public virtual Post Parent { get; set; }
        public virtual IList<User> Users { get; set; }
        /// <summary>The post's department (a Group id).</summary>
        public virtual long? Group { get; set; }
        public virtual string Descrip { get; set; }
        public virtual string Code { get; set; }
        public virtual Rank Rank { get; set; }
        public virtual long UnitId { get; set; }
        /// <summary>The posts below it, as KnowledgeController.HomeAndNodes's index reads them (not stored).</summary>
        public IList<Post> Posts;

        /// <summary>Stores a new post under its leader's post (bossId: the superior post, none when null).</summary>
        public virtual object Save(long? bossId)
        {
            Parent = bossId.HasValue ? GetRepository().FindById(typeof(Post), bossId.Value) as Post : null;
            var id = Save();
            LinkToGroup();
            return id;
        }

        /// <summary>Stores the edited post under its leader's post (bossId as in Save).</summary>
        public virtual void Edit(long? bossId)
        {
            Parent = bossId.HasValue ? GetRepository().FindById(typeof(Post), bossId.Value) as Post : null;
            Update();
            LinkToGroup();
        }

        /// <summary>Deletes the post's record.</summary>
        public virtual void Del()
        {
            GetRepository().Execute(new Dictionary<string, object> { { "id", Id } }, "DELETE FROM GroupPost WHERE PostId = @id");
            Delete();
        }

        /// <summary>Lists the post in its department's Posts (the rows GroupPost), which the department pickers read.</summary>
        private void LinkToGroup()
        {
            GetRepository().Execute(new Dictionary<string, object> { { "id", Id }, { "group", Group } },
                "DELETE FROM GroupPost WHERE PostId = @id", "INSERT INTO GroupPost (GroupId, PostId) SELECT Id, @id FROM `Group` WHERE Id = @group");
        }
    }
}
