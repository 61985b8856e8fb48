namespace MELVABEX.Models.Entity
{
    /// <summary>A system action an operator can be given (SettingsController.OperatorRights's action list: id and name).</summary>
    public class Base_Action : Basic<int>
    {
        public virtual string ActionName { get; set; }
    }
}
