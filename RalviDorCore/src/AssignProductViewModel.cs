/*
 * Builds a tree of scanned products to assign to a location, flattens it into a barcode list for
 * the API, and caches it in SQLite as JSON. AddNewProduct places each scan. A pack becomes an
 * entry whose children are its inner barcodes. Items sharing a GTIN are gathered under a group
 * entry, which is created when a second item with that GTIN arrives. CheckEmptyOrSingleNodes
 * collapses groups that are left with one child or none, and ToApiModel walks the tree.
 * AssignProductList keeps one serialized tree per location id and starts its writes without
 * awaiting them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalviDor.Core
{
	public class AssignProductViewModel
	{
		[JsonProperty(PropertyName = "displayed_name")]
		public string DisplayedName { get; set; }

		[JsonProperty(PropertyName = "displayed_barcode")]
		public string DisplayedBarcode { get; set; }

		[JsonProperty(PropertyName = "product_info")]
		public LogisticInfoResponse ProductInfo { get; set; }

		[JsonProperty(PropertyName = "children")]
		public List<AssignProductViewModel> Children { get; set; }

		/// <summary>
		/// True for a grouping entry made to hold items with the same GTIN, rather than for a
		/// scanned item.
		/// </summary>
		[JsonProperty(PropertyName = "node")]
		public bool Node { get; set; }

		public void AddChild(AssignProductViewModel child)
		{
			if (Children == null)
				Children = new List<AssignProductViewModel> ();
			Children.Add (child);
		}

		[JsonIgnore]
		public bool HasChildren {
			get { return Children != null && Children.Count > 0; }
		}

		[JsonIgnore]
		public int ChildrenCount
		{
			// Counts leaves, and an entry with no children counts as one. For example, a group of
			// two single items gives 2, and a pack with three inner barcodes gives 3.
			get 
			{
				if (!this.HasChildren)
					return 1;
				return AssignProductViewModel.TotalCount (Children);
			}
		}

		/// <summary>
		/// Adds the leaf counts of entries that have children instead of counting those entries
		/// themselves. A null list gives 0.
		/// </summary>
		public static int TotalCount(IList<AssignProductViewModel> products)
		{
			var res = 0;
			if (products == null)
				return res;
			foreach (var p in products) {
				if (p.HasChildren)
					res += AssignProductViewModel.TotalCount (p.Children);
				else
					res++;
			}
			return res;
		}

		/// <summary>
		/// Returns false when the scan is refused as a duplicate, and true once it has been placed.
		/// </summary>
		public bool AddNewProduct(string barcode, LogisticInfoResponse productInfo)
		{
			if (Children == null)
				Children = new List<AssignProductViewModel> ();
			var newProduct = new AssignProductViewModel {
				DisplayedBarcode = barcode.TrimBarcode(),
				ProductInfo = productInfo
			};

			// A pack whose multipack id already appears among the top-level entries is refused.
			// Otherwise each inner barcode is added through the name-based overload, which groups
			// them by GTIN.
			if (productInfo.ItemType == LogisticItemType.Multipack || productInfo.ItemType == LogisticItemType.Multilevel) {
				if (Children.Any(p => p.ProductInfo != null && p.ProductInfo.MultipackId == productInfo.MultipackId))
					return false;
				
				// multipack or multipack with multipack information
				foreach (var b in productInfo.Barcodes) {
					newProduct.AddNewProduct (b.Databar, b.Name);
				}
				Children.Add (newProduct);
			} else {
				// single item or item inside multipack
				var node = Children.SingleOrDefault (p => (p.ProductInfo != null && p.ProductInfo.ItemType == LogisticItemType.Databar && p.ProductInfo.Gtin.Equals (productInfo.Gtin)) || p.DisplayedBarcode.Equals (productInfo.Gtin));
				if (node != null) {
					// The same trimmed barcode is refused whether it sits on the entry itself or
					// among its group's children.
					if (node.DisplayedBarcode.Equals(newProduct.DisplayedBarcode) || (node.Children != null && node.Children.Any(p => p.DisplayedBarcode.Equals(newProduct.DisplayedBarcode))))
						return false;//items inside node can't be equal
					if (node.Node)
						node.AddChild (newProduct);
					else {
						// The existing single item and the new one move under a fresh group
						// labelled with the GTIN and product name. For example, two serial codes
						// of the same GTIN first give one entry, then a group that holds both.
						var group = new AssignProductViewModel {
							DisplayedBarcode = productInfo.Gtin,
							DisplayedName = productInfo.ProductName,
							Node = true
						};
						Children.Remove (node);
						group.AddChild (node);
						group.AddChild (newProduct);
						Children.Add (group);
					}
				} else
					Children.Add (newProduct);
			}
			return true;
		}

		/// <summary>
		/// Used for the inner barcodes of a pack. It matches a child when that child's barcode
		/// reduces to the same GTIN or the child is a group labelled with it. Grouping works the
		/// same way as above, but without duplicate checks and without a result. A new group takes
		/// its name from the entry already there.
		/// </summary>
		public void AddNewProduct(string barcode, string name)
		{
			var newGtin = barcode.Gtin ();
			var newProduct = new AssignProductViewModel {
				DisplayedBarcode = barcode.TrimBarcode(),
				DisplayedName = name
			};

			if (this.Children == null)
				Children = new List<AssignProductViewModel> ();

			var node = Children.SingleOrDefault (p => p.DisplayedBarcode.Gtin().Equals(newGtin) || p.DisplayedBarcode.Equals(newGtin));

			if (node == null)
				Children.Add (newProduct);
			else {
				if (node.Node)
					node.AddChild (newProduct);
				else {
					var group = new AssignProductViewModel {
						DisplayedBarcode = newGtin,
						DisplayedName = node.DisplayedName,
						Node = true
					};
					Children.Remove (node);
					group.AddChild (node);
					group.AddChild (newProduct);
					Children.Add (group);
				}
			}
		}

		/// <summary>
		/// A group with exactly one child takes over that child's barcode, name, info and children
		/// and becomes a plain entry. Groups left with no children are then removed. Only top-level
		/// entries are tidied.
		/// </summary>
		public void CheckEmptyOrSingleNodes()
		{
			foreach (var child in Children) {
				if (child.Children != null && child.Children.Count == 1 && child.Node) {
					var one = child.Children.First ();
					child.DisplayedBarcode = one.DisplayedBarcode;
					child.DisplayedName = one.DisplayedName;
					child.ProductInfo = one.ProductInfo;
					child.Children = one.Children;
					child.Node = false;
				}
			}
			Children.RemoveAll (p => p.Node && (p.Children == null || p.Children.Count == 0));
		}

		/// <summary>
		/// Flattens the tree into the request's barcode list. LocationId is not set here.
		/// </summary>
		public AssignProductModel ToApiModel()
		{
			var model = new AssignProductModel ();
			model.Barcodes = new List<Barcode> ();
			this.AddToApiModel (model.Barcodes, this.Children, null);
			return model;
		}

		/// <summary>
		/// A pack entry is sent as its code with its multipack id, a group is walked, and a single
		/// item carries the multipack id it was given.
		/// </summary>
		private void AddToApiModel(List<Barcode> targetList, List<AssignProductViewModel> sourceList, long? parentMultipackId)
		{
			foreach (var source in sourceList) {
				// A pack is sent as a single code, so its inner barcodes are not listed
				// separately.
				if (source.ProductInfo != null && source.ProductInfo.ItemType != LogisticItemType.Databar) {
					targetList.Add (new Barcode {
						Code = source.DisplayedBarcode,
						MultipackId = source.ProductInfo.MultipackId
					});
				} else if (source.HasChildren) {
					// Groups pass on the id they received, and that id starts as null from
					// ToApiModel.
					this.AddToApiModel (targetList, source.Children, parentMultipackId);
				} else {
					targetList.Add (new Barcode {
						Code = source.DisplayedBarcode,
						MultipackId = parentMultipackId
					});
				}
			}
		}

		/// <summary>
		/// Gives the JSON of the whole tree, which is the text the cache stores in ContentJson.
		/// </summary>
		public override string ToString ()
		{
			var serializer = new RestSharpJsonNetSerializer ();
			return serializer.Serialize (this);
		}
	}

    public class AssignProductModel
    {
        [JsonProperty("location_id")]
        public long LocationId { get; set; }

        [JsonProperty("barcodes")]
        public List<Barcode> Barcodes { get; set; }

        /// <summary>
        /// Posts the location id and barcodes to /logistic/assign. The success callback receives a
        /// status for each barcode.
        /// </summary>
        public void Assign(Action<AssignProductResponse> successCallback, Action<BaseResponse> errorCallback)
        {
            var request = new AitRequest("/logistic/assign", RestSharp.Method.POST);
            request.AddBody(this);
            request.AutologInIfNeedAndExecuteAsync (successCallback, errorCallback);
        }
    }

    public class Barcode
    {
        [JsonProperty(PropertyName = "barcode")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "mp")]
        public long? MultipackId { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonIgnore]
        public AssignStatus StatusCode 
		{
            get
            {
                // Only the exact lowercase "ok" counts as success, and any other value is an
                // error.
                return this.Status.Equals("ok") ? AssignStatus.Ok : AssignStatus.Error;
            }
        }

        public enum AssignStatus
        {
            Ok,
            Error
        }
    }

    public class AssignProductResponse : BaseResponse
    {
        [JsonProperty(PropertyName = "result")]
        public List<Barcode> ProductAssignResult { get; set; }

        [JsonIgnore]
        public bool ContainsError
        {
            get
            {
                // True if any returned barcode has an error status.
                return this.ProductAssignResult.Any(p => p.StatusCode == Barcode.AssignStatus.Error);
            }
        }
    }

	//Cache
	public class AssignProductList
	{
		/// <summary>
		/// One cached tree per location id.
		/// </summary>
		[SQLite.PrimaryKey]
		public long LocationId { get; set; }

		/// <summary>
		/// Holds the serialized tree, declared with a maximum length of 64000.
		/// </summary>
		[SQLite.MaxLength(64000)]
		public string ContentJson { get; set; }

		public static async System.Threading.Tasks.Task<AssignProductList> GetByLocationId(long locationId)
		{
			return await DataContext.Instance.DB.GetAsync<AssignProductList>(p => p.LocationId == locationId);
		}

		/// <summary>
		/// Returns null when no row comes back; otherwise turns the stored JSON back into a tree.
		/// </summary>
		public static async System.Threading.Tasks.Task<AssignProductViewModel> GetModelByLocationId(long locationId)
		{
			var item = await AssignProductList.GetByLocationId (locationId);
			if (item == null)
				return null;
			var serializer = new RestSharpJsonNetDeserializer ();
			return serializer.Deserialize<AssignProductViewModel>(item.ContentJson);
		}

		/// <summary>
		/// Returns at once. Serialization and the insert run on a thread-pool thread, and the
		/// insert task is not awaited.
		/// </summary>
		public static void Insert(long locationId, AssignProductViewModel products)
		{
			System.Threading.ThreadPool.QueueUserWorkItem ((System.Object t) => {
				var json = products.ToString();
				DataContext.Instance.DB.InsertAsync(new AssignProductList {
					LocationId = locationId,
					ContentJson = json
				});
			});
		}

		/// <summary>
		/// Rewrites the found row's JSON. When the lookup fails or finds nothing, it inserts a new
		/// row instead. All of this runs after the method returns.
		/// </summary>
		public static void InsertOrUpdate(long locationId, AssignProductViewModel products)
		{
			AssignProductList.GetByLocationId (locationId).ContinueWith (t => {
				if (t.Exception == null && t.Result != null) {
					var item = t.Result;
					item.ContentJson = products.ToString ();
					DataContext.Instance.DB.UpdateAsync (item);
				} else {
					Insert (locationId, products);
				}
			});
		}

		/// <summary>
		/// Removes the cached row only when the lookup succeeds and returns one.
		/// </summary>
		public static void Delete(long locationId)
		{
			AssignProductList.GetByLocationId (locationId).ContinueWith (t => {
				if (t.Exception == null && t.Result != null) {
					DataContext.Instance.DB.DeleteAsync (t.Result);
				}
			});
		}
	}
}
