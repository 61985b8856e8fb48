using System.Collections.Generic;
using MELVABEX.Models.Entity;

namespace MELVABEX.Controllers
{
    /// <summary>A first-letter group of the area tree built by SettingsController.AddOneAreaList.</summary>
    public class OneAreaList
    {
        public string letter { get; set; }
        public List<TwoAreaList> TwoList { get; set; }
    }

    /// <summary>An area of the area tree with its customer count.</summary>
    public abstract class AreaListNode
    {
        public long Id { get; set; }
        public string Data { get; set; }
        public long ParentId { get; set; }
        public string Letter { get; set; }
        public string FirstLetter { get; set; }
        public int Sort { get; set; }
        public string Type { get; set; }
        public int Total { get; set; }
        public int CustomerNum { get; set; }
    }

    /// <summary>A second-level area of the area tree, with its children.</summary>
    public class TwoAreaList : AreaListNode
    {
        public List<TreeAreaList> TreeList { get; set; }
    }

    /// <summary>A third-level area of the area tree, with its children.</summary>
    public class TreeAreaList : AreaListNode
    {
        public List<FourAreaList> FourList { get; set; }
    }

    /// <summary>An area with its parent's name, as SettingsController.GetLocations lists them.</summary>
    public class Location
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long PId { get; set; }
        public string PName { get; set; }
    }
}
