/*
 * Local SQLite copy of a purchase, with implicit conversions to and from the server PurchaseModel.
 * Each photo URL list is stored as one comma-joined column; the List properties split that text
 * lazily and cache the result. SerializeImages writes the lists back, and Add and UpdateOrInsert
 * call it before saving. The static methods save, read and upsert rows through
 * DataContext.Instance.DB; the void ones do not await their writes.
 */
using System;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalviDor.Core
{
	public class UserPurchase
	{
		/// <summary>
		/// Used to join and split the photo URL columns, so "a.jpg,b.jpg" becomes two entries.
		/// </summary>
		const string Separator = ",";

		[PrimaryKey]
		public int Id { get; set; }

		public PurchaseStatus PurchaseStatus { get; set; }

		public string RejectReason { get; set; }

		public long ScanId { get; set; }

		public string Barcode { get; set; }

		public string ProductName { get; set; }

        public string Brand { get; set; }

		public string ContactEmail { get; set; }

        /// <summary>
        /// Column length limits for the text stored by sqlite-net.
        /// </summary>
        [MaxLength(1024)]
        public string Description { get; set; }

        public DateTime PurchaseDate { get; set; }
		public int? MaxManufacturerWarranty { get; set; }

        public int ManufacturerWarranty { get; set; }

        public int? MaxExtendedWarranty { get; set; }

        public int ExtendedWarranty { get; set; }

		public string ActivationCode { get; set; }

		[MaxLength(1512)]
		public string ReceiptPhotos { get; set; }

		[MaxLength(1512)]
		public string ProductPhotos { get; set; }

		public string Certificate { get; set; }

		public string ProductImage { get; set; }

		[Ignore]
		public List<string> ReceiptPhotosList
		{
			get
			{ 
				// Parsed once and cached, so later changes to the ReceiptPhotos text are not seen
				// until the list is set to null. Empty or null text gives an empty list.
				if (mReceiptPhotosList == null) {
					mReceiptPhotosList = string.IsNullOrEmpty (ReceiptPhotos) ? new List<string> () : new List<string> (ReceiptPhotos.Split(Separator.ToCharArray()));
				}
				return mReceiptPhotosList;
			}
			set
			{ 
				mReceiptPhotosList = value;
			}
		}

		[Ignore]
		public List<string> ProductPhotosList
		{
			get
			{ 
				// Uses the same lazy split and caching as the receipt list.
				if (mProductPhotosList == null) {
					mProductPhotosList = string.IsNullOrEmpty (ProductPhotos) ? new List<string> () : new List<string> (ProductPhotos.Split(Separator.ToCharArray()));
				}
				return mProductPhotosList;
			}
			set
			{ 
				mProductPhotosList = value;
			}
		}

		private List<string> mReceiptPhotosList;

		private List<string> mProductPhotosList;

		public void SerializeImages()
		{
			// Must run before saving, since only the joined text columns are stored. An empty list
			// becomes "", which splits back to an empty list.
			ReceiptPhotos = String.Join(Separator, ReceiptPhotosList);
			ProductPhotos = String.Join(Separator, ProductPhotosList);
		}

		public static implicit operator PurchaseModel(UserPurchase purchase)
		{
			// Status passes through the PurchaseStatusCode setter into its text form. The cached
			// list objects are assigned as they are, so both models share the same lists.
			return new PurchaseModel() { 
				Id = purchase.Id,
				ProductName = purchase.ProductName,
				Brand = purchase.Brand,
				PurchaseStatusCode = purchase.PurchaseStatus,
				RejectReason = purchase.RejectReason,
				ScanId = purchase.ScanId,
				Barcode = purchase.Barcode,
                ContactEmail = purchase.ContactEmail,
				Description = purchase.Description,
				PurchaseDate = purchase.PurchaseDate.ToShortServerFormat(),
				ManufacturerWarranty = purchase.ManufacturerWarranty,
                ExtendedWarranty = purchase.ExtendedWarranty,
				ReceiptPhotos = purchase.ReceiptPhotosList,
				ProductPhotos = purchase.ProductPhotosList,
                MaxManufacturerWarranty = purchase.MaxManufacturerWarranty,
                MaxExtendedWarranty = purchase.MaxExtendedWarranty,
				Certificate = purchase.Certificate,
				ActivationCode = purchase.ActivationCode,
				ProductImage = purchase.ProductImage,
			};
		}

		public static implicit operator UserPurchase(PurchaseModel purchase)
		{
			// Id.Value throws when the server model has no id, and DateTime.Parse throws on date
			// text it cannot read.
			return new UserPurchase() { 
				Id = purchase.Id.Value,
				ProductName = purchase.ProductName,
				Brand = purchase.Brand,
				PurchaseStatus = purchase.PurchaseStatusCode,
				RejectReason = purchase.RejectReason,
				ScanId = purchase.ScanId,
				Barcode = purchase.Barcode,
                ContactEmail = purchase.ContactEmail,
				Description = purchase.Description,
				PurchaseDate = DateTime.Parse(purchase.PurchaseDate.ToLocalDateFormat()),
				ManufacturerWarranty = purchase.ManufacturerWarranty,
                ExtendedWarranty = purchase.ExtendedWarranty,
				ReceiptPhotosList = purchase.ReceiptPhotos,
				ProductPhotosList = purchase.ProductPhotos,
                MaxManufacturerWarranty = purchase.MaxManufacturerWarranty,
                MaxExtendedWarranty = purchase.MaxExtendedWarranty,
				Certificate = purchase.Certificate,
				ActivationCode = purchase.ActivationCode,
				ProductImage = purchase.ProductImage,
			};
		}

		public static void Add(UserPurchase entity)
		{
			entity.SerializeImages();

			// Replaces any row with the same Id; the write is started but not awaited.
			DataContext.Instance.DB.InsertOrReplaceAsync(entity);
		}

		public static async Task<UserPurchase> GetById(int id)
		{
			// Returns the single row with this Id; when none matches, the task faults rather than
			// returning null.
			return await DataContext.Instance.DB.GetAsync<UserPurchase>(p => p.Id == id);
		}

		public static async Task<List<UserPurchase>> GetAllAsync()
		{
			return await DataContext.Instance.DB.Table<UserPurchase>().ToListAsync();
		}

        public static void UpdateOrInsert(UserPurchase userPurchase)
        {
            DataContext.Instance.DB.GetAsync<UserPurchase>(p => p.Id == userPurchase.Id)
            .ContinueWith(t =>
                {
                    // Updates the existing row field by field, leaving ProductName, Barcode,
                    // ScanId and both Max warranty values as stored locally. If the lookup faults
                    // (for example, when no row has this Id) or returns null, the incoming
                    // purchase is inserted instead.
                    if (t.Exception == null && t.Result != null)
                    {
                        var localEntry = t.Result;
                        localEntry.Brand = userPurchase.Brand;
                        localEntry.ContactEmail = userPurchase.ContactEmail;
                        localEntry.Description = userPurchase.Description;
                        localEntry.PurchaseDate = userPurchase.PurchaseDate;
                        localEntry.ManufacturerWarranty = userPurchase.ManufacturerWarranty;
                        localEntry.ExtendedWarranty = userPurchase.ExtendedWarranty;
                        localEntry.PurchaseStatus = userPurchase.PurchaseStatus;
                        // Joins the incoming lists into text so the columns can be copied below.
                        userPurchase.SerializeImages();
                        localEntry.ReceiptPhotos = userPurchase.ReceiptPhotos;
                        localEntry.ProductPhotos = userPurchase.ProductPhotos;
                        localEntry.RejectReason = userPurchase.RejectReason;
                        localEntry.Certificate = userPurchase.Certificate;
                        localEntry.ActivationCode = userPurchase.ActivationCode;
                        localEntry.ProductImage = userPurchase.ProductImage;
                        DataContext.Instance.DB.UpdateAsync(localEntry);
                    }
                    else
                    {
                        Add(userPurchase);
                    }
                });        
        }

        public static void DropTable()
        {
            // The table is created again only after the drop task finishes.
            DataContext.Instance.DB.DropTableAsync<UserPurchase>()
            .ContinueWith(t =>
                {
                    DataContext.Instance.DB.CreateTableAsync<UserPurchase>(); 
                });
        }
    }
}
