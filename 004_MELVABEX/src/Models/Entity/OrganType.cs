// The kinds CustomerController.SearchImportExport's members, customers and change records hold.
namespace MELVABEX.Models.Entity
{
    public enum OrganType { SaleUnit, City, Province }

    public enum SendStatus { Done, Pushing, WaitSend, WaitBack }

    public enum BelongTo { Sale }

    public enum BImportType { Create, Modcify }
}
