/*
 * Names nineteen kinds of cell, ProductName through Certificate; with no explicit values they
 * number from 0 in declared order.
 */
namespace RalviDor.Droid2015
{
    public enum CellType
    {
        ProductName,
        ImageCarousel,
        ActionButtons,
        AuthenticationStatus,
        ScanDatabar,
        Expert,
        Text,
        TextProductDetails,
        Color,
        Video,
        VideoProductDetails,
        Image,
        ImageProductDetails,
        NutritionInfo,
        Rating,
        SocialButton,
        ProductDetails,
        ChainOfCustody,
        Certificate,
    }
}
