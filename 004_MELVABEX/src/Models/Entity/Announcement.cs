using System;

namespace MELVABEX.Models.Entity
{
    /// <summary>A global announcement (ToolsController.MessageTemplates); the code names none of its fields beyond the common ones.</summary>
    public class Announcement : Basic<long>
    {
        /// <summary>For everyone or for a department (the market dashboard counts them).</summary>
        public virtual NoticeType? Type { get; set; }
        public virtual string Title { get; set; }
        public virtual string Content { get; set; }
    }
}
