/*
 * Wraps a user scan, a purchase, or both, behind one set of properties so a record can be shown
 * without regard to its kind. Type decides the branches: a purchase wins whenever it is set, and a
 * scan is used otherwise. With neither set, ProductName, Date and Barcode fall back to an empty
 * string.
 */
using System;
using System.Linq;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class ScanAndPurchase
    {
        public UserScan Scan { get; set; }
        public UserPurchase Purchase { get; set; }

        public RecordType Type
        {
            get 
            { 
                if (Purchase != null) 
                { 
                    return RecordType.Purchase; 
                } 
                else if (Scan != null) 
                { 
                    return RecordType.Scan;
                }
                return RecordType.None;
            }
        }

        public String ProductName
        {
            get
            {
                // A scan without content has no name, so it also yields an empty string.
                if (Type == RecordType.None || (Purchase == null && Scan.Content == null))
                {
                    return string.Empty;
                }
                return Type == RecordType.Purchase ? Purchase.ProductName : Scan.Content.ProductName;
            }
        }

        public String Date
        {
            get 
            {
                if (Type == RecordType.None)
                {
                    return string.Empty;
                }
                // The "d" format gives the current culture's short date; scan times are held in
                // UTC and shown in local time, and purchase dates are shown as they are.
                return Type == RecordType.Purchase ? Purchase.PurchaseDate.ToString("d") : Scan.ScanDateUtc.ToLocalTime().ToString("d"); 
            }
        }
        public PurchaseStatus Status
        {
            get { return Type == RecordType.Purchase ? Purchase.PurchaseStatus : PurchaseStatus.None; }
        }
        public String Barcode
        {
            get
            {
                if (Type == RecordType.None)
                {
                    return string.Empty;
                }
                return Type == RecordType.Purchase ? Purchase.Barcode : Scan.Barcode;
            }
        }
        public DateTime WarrantyEndDate
        {
            get 
            { 
                // Both warranty terms are added in months from the purchase date, e.g. 12
                // manufacturer and 24 extended months end 36 months after purchase; records
                // without a purchase get DateTime.MinValue.
                if (Type == RecordType.Purchase)
                {
                    return Purchase.PurchaseDate.AddMonths(Purchase.ManufacturerWarranty)
                        .AddMonths(Purchase.ExtendedWarranty);
                }
                return DateTime.MinValue;
            }
        }
        public Int64 ScanId
        {
            get { return Type == RecordType.Purchase ? Purchase.ScanId : Scan.ScanId; }
        }
        public String Image
        {
            get
            {
                if (Type == RecordType.Scan)
                {
                    if (Scan.Content != null)
                    {
                        var url = Scan.Content.ProductImageURL;
                        // A scan's own image URL wins. Only when it is null or empty is the first
                        // info entry of image or transparent-photo type used; if none exists, the
                        // empty or null URL is returned.
                        if (string.IsNullOrEmpty(url) && Scan.Content.ProductInfoCollection != null)
                        {
                            var photoInfo = Scan.Content.ProductInfoCollection.FirstOrDefault(p =>
                                p.TypeCode == ProductInfoType.Image ||
                                p.TypeCode == ProductInfoType.TransparentPhoto
                            );
                            if (photoInfo != null)
                            {
                                return photoInfo.Content;
                            }
                        }
                        return url;
                    }
                }
                else
                {
                    if (Purchase.ProductPhotosList != null)
                    {
                        // Yields null, not an empty string, when the photo list is empty.
                        return Purchase.ProductPhotosList.FirstOrDefault();
                    }
                }
                return string.Empty;
            }
        }
        public AitResponseStatus AuthenticateStatus
        {
            get
            {
                // Anything that is not a scan with content reports Error.
                return (Type == RecordType.Scan && Scan.Content != null) ? Scan.Content.AitStatus : AitResponseStatus.Error;
            }
        }
        public DateTime DateTime
        {
            get 
            { 
                return Type == RecordType.Purchase ? Purchase.PurchaseDate : Scan.ScanDateUtc.ToLocalTime(); 
            }
        }
    }
}
