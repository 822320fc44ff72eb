/*
 * Wraps a purchase model for the add or edit screen. GetFromDbAsync reopens a stored purchase in
 * Edit mode, and CreateNew starts a New record with warranty limits filled in. The PurchaseDate
 * property converts between DateTime and the model's string field, and both expiration strings are
 * derived from it. The photo helpers match entries by file name without extension, and Save writes
 * the model back through UserPurchase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    /// <summary>
    /// Wraps a purchase for the edit screen. Warranty lengths are in months, and PurchaseDate is
    /// stored as a server format string on the model.
    /// </summary>
    public class PurchaseViewModel
    {
        public const int DefaultMaxWarranty = 36;
        public const int DefaultMaxExtWarranty = 36;

        public WarrantyProcess WarrantyProcessType { get; set; }
        public PurchaseModel Purchase { get; set; }
        public RecordModeType RecordMode { get; set; }
        public bool SubmitNotAllowed { get;  set; }
        
        //  Methods

        public static async Task<PurchaseViewModel> GetFromDbAsync(int id)
        {
            // If no stored purchase has this id, the method returns null instead of a view model.
            var p = await UserPurchase.GetById(id);
            if (p != null)
            { 
                // A Rejected purchase reopens under BySerialNumber and any other status under
                // ByReceipt. Reloaded records always start with submit disallowed.
                return new PurchaseViewModel {
                    Purchase = p,
                    RecordMode = RecordModeType.Edit,
                    WarrantyProcessType = p.PurchaseStatus == PurchaseStatus.Rejected ? 
                                          WarrantyProcess.BySerialNumber : WarrantyProcess.ByReceipt,
                    SubmitNotAllowed = true
                };
            }

            return null;
        }

        public static PurchaseViewModel CreateNew(WarrantyProcess warrantyProcess, PurchaseModel purchase, int? maxManufacturerWarranty, int? maxExtendedWarranty)
        {
            // Missing limits default to 36 months each. The chosen warranty starts at the maximum.
            int maxWarranty = maxManufacturerWarranty ?? DefaultMaxWarranty;
            int maxExtWarranty = maxExtendedWarranty ?? DefaultMaxExtWarranty;

            // The initializer assigns in order, so Purchase is set before the PurchaseDate setter
            // writes the current UTC date into it. Swapping the two would dereference a null
            // Purchase.
            var viewModel = new PurchaseViewModel
            { 
                Purchase = purchase,
                RecordMode = RecordModeType.New,
                PurchaseDate = DateTime.UtcNow
            };
            viewModel.Purchase.MaxManufacturerWarranty = maxWarranty;
            viewModel.Purchase.MaxExtendedWarranty = maxExtWarranty;
            viewModel.Purchase.ManufacturerWarranty = maxWarranty;
            viewModel.Purchase.ExtendedWarranty = maxExtWarranty;
            viewModel.WarrantyProcessType = warrantyProcess;

            return viewModel;
        }

        public bool HasProductName
        {
            get { return !string.IsNullOrEmpty(Purchase.ProductName); }
        }

        public bool HasBrand
        {
            get { return !string.IsNullOrEmpty(Purchase.Brand); }
        }

        public DateTime PurchaseDate
        {
            // The model stores the date as a string, so every read parses it again. A null or
            // unparseable string makes DateTime.Parse throw.
            get { return DateTime.Parse(Purchase.PurchaseDate); }
            set
            {
                Purchase.PurchaseDate = value.ToShortServerFormat();
            }
        }

        public int TotalImagesCount
        {
            get
            {
                // A missing list counts as zero. For example, two receipt photos and a null
                // product list give a total of 2.
                var receiptCount = Purchase.ReceiptPhotos != null ? Purchase.ReceiptPhotos.Count : 0;
                var productCount = Purchase.ProductPhotos != null ? Purchase.ProductPhotos.Count : 0;
                return receiptCount + productCount;
            }
        }

        public string RemoteImageUrl(string imageUri, PurchasePhotoType photoType)
        {
            // Only the file name without extension is compared. For example, a local path ending
            // in receipt1.jpg matches a remote entry named receipt1.png.
            return RemoteImageUrlByName(Path.GetFileNameWithoutExtension(imageUri), photoType);
        }

        public string RemoteImageUrlByName(string imageName, PurchasePhotoType photoType)
        {
            var list = photoType == PurchasePhotoType.Receipt ? Purchase.ReceiptPhotos : Purchase.ProductPhotos;
            // Photos are matched by file name without extension, so local and remote names for the
            // same photo compare equal. Returns null if none match or there is no list.
            return list != null ? list.Find(i => Path.GetFileNameWithoutExtension(i) == imageName) : null;
        }

        public void RemoveImage(string imageUri, PurchasePhotoType photoType)
        {
            var list = photoType == PurchasePhotoType.Receipt ? Purchase.ReceiptPhotos : Purchase.ProductPhotos;
            var remote = RemoteImageUrl(imageUri, photoType);
            // If no remote name matches, remote is null and the list is unchanged.
            if (list != null)
                list.Remove(remote);
        }

        public void Save()
        {
            // Writes to the same UserPurchase store that GetFromDbAsync reads from.
            UserPurchase.UpdateOrInsert((UserPurchase)Purchase);
        }

        public string ManufacturerWarrantyExpiration
        {
            get
            {
                // For example, a purchase date of 15 Mar 2021 with 24 manufacturer months expires
                // on 15 Mar 2023.
                return PurchaseDate.AddMonths(Purchase.ManufacturerWarranty).ToShortDate();
            }
        }

        public string ExtendedWarrantyExpiration
        {
            get
            {
                // Extended months are counted from the manufacturer end. With 24 and 12 months
                // from 15 Mar 2021, the result is 15 Mar 2024.
                return PurchaseDate.AddMonths(Purchase.ManufacturerWarranty).AddMonths(Purchase.ExtendedWarranty).ToShortDate();
            }
        }

        public bool ValidReceipt
        {
            // Any process other than ByReceipt is always valid. ByReceipt is valid only when
            // ReceiptPhotos holds at least one entry.
            get
            {
                // Only the Manual process needs at least one receipt photo.
                return WarrantyProcessType != WarrantyProcess.ByReceipt || (Purchase.ReceiptPhotos != null && Purchase.ReceiptPhotos.Any());
            }
        }
    }
}
