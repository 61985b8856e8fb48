namespace MELVABEX.Utils
{
    /// <summary>
    /// Resource codes MarketController.CampaignCustomers checks: the campaign pages follow the market section's pattern (20201xx
    /// campaigns, as MarketController.FormPages's campaign page checks 2020102/2020103/2020104; 02 add, 03 edit, 04 delete).
    /// No file gives the target customers' tabs a block: they take the free 20209xx.
    /// </summary>
    public enum Authorize : long
    {
        Market_Campaign_AddCampaign = 2020102,
        Market_Campaign_EditCampaign = 2020103,
        Market_Campaign_DelCampaign = 2020104,
        Market_Target_Customer_Service = 2020901,
        Market_Target_Customer_TabDetail = 2020902,
        Market_Target_Customer_TabMaterialGear = 2020903,
        Market_Target_Customer_TabMatingTrain = 2020904,
        Market_Target_Customer_TabPipeline = 2020905,
        Market_Target_Customer_TabFollow = 2020906,
        Market_Target_Customer_TabTracked = 2020907,
        Market_Target_Customer_TabCollaborate = 2020908,
    }

    /// <summary>The data-authority resources of the target customers' tabs: the tabs' own codes (see Authorize).</summary>
    public enum AuthRecourse : long
    {
        Market_Target_Customer_Service = Authorize.Market_Target_Customer_Service,
        Market_Target_Customer_TabDetail = Authorize.Market_Target_Customer_TabDetail,
        Market_Target_Customer_TabMaterialGear = Authorize.Market_Target_Customer_TabMaterialGear,
        Market_Target_Customer_TabMatingTrain = Authorize.Market_Target_Customer_TabMatingTrain,
        Market_Target_Customer_TabPipeline = Authorize.Market_Target_Customer_TabPipeline,
        Market_Target_Customer_TabFollow = Authorize.Market_Target_Customer_TabFollow,
        Market_Target_Customer_TabTracked = Authorize.Market_Target_Customer_TabTracked,
        Market_Target_Customer_TabCollaborate = Authorize.Market_Target_Customer_TabCollaborate,
    }
}
