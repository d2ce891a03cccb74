/*
 * Declares plain data classes whose public get/set properties hold values without checking them: a
 * per-shop product record with prices, stock quantities, category tags and ids, and vendor
 * details; a three-field product key; an ordering-vendor record with contact, address, upload and
 * download flags, and credentials; and two API answer shapes. None of the types has methods or
 * calls the others, so their shared rule is simply that whatever a caller assigns is stored and
 * read back unchanged.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;


using System.ComponentModel.DataAnnotations;

using welviZo.logs;
using System.IO.Compression;

namespace welviZo
{
    /// <summary>
    /// One product as seen by one shop. Numbers default to 0 and strings to null until assigned, so
    /// a half-filled instance carries no sign of which fields were really set.
    /// </summary>
    public class Products
    {
        public int productid { get; set; }
        public int shopid { get; set; }
        public string productcode { get; set; }
        public string productname { get; set; }
        public string barcode1 { get; set; }
        public string barcode2 { get; set; }
        public string uom { get; set; }
        public decimal shopcost { get; set; }
        public decimal shopprice { get; set; }
        public decimal vencost { get; set; }
        public decimal venprice { get; set; }
        public bool isbillable { get; set; }
        public bool isactive { get; set; }
        public bool isincluded { get; set; }
        public bool isusagepart { get; set; }
        public bool isorderpart { get; set; }
        public bool iseditable { get; set; }
        public bool istemprecord { get; set; }
        public decimal reorderpoint { get; set; }
        public decimal reordermax { get; set; }
        public decimal pkgcount { get; set; }
        /// <summary>
        /// Nullable, unlike shopid, so "no account" can be told apart from account 0.
        /// </summary>
        public int? shopaccountid { get; set; }
        public string accountincome { get; set; }
        public string accountcogs { get; set; }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal qohValue = 0;
        public decimal qoh { get => qohValue; set => qohValue = value;  }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal qooValue = 0;
        /// <summary>
        /// Same pattern as qoh: the field starts at 0, and the getter and setter pass the value
        /// straight through.
        /// </summary>
        public decimal qoo { get => qooValue; set => qooValue = value;  }
        public string tagcategory1 { get; set; }
        public string tagcategory2 { get; set; }
        public string tagcategory3 { get; set; }
        public string tagcategory4 { get; set; }
        public string tagcategory5 { get; set; }
        public string tagcategory6 { get; set; }
        public string vendorcode { get; set; }
        public int vendorid { get; set; }
        public string vendorname { get; set; }
        public string category { get; set; }
        public string manufacturer { get; set; }

        /// <summary>
        /// The explicit 0 equals the int default, so an unassigned category id and a deliberately
        /// zero one read the same.
        /// </summary>
        public int categoryid1 { get; set; } = 0;
        public int categoryid2 { get; set; } = 0;
        public int categoryid3 { get; set; } = 0;
        public int categoryid4 { get; set; } = 0;
        public int categoryid5 { get; set; } = 0;
        public int categoryid6 { get; set; } = 0;

        public string vendoruom { get; set; }
        public decimal qtypoconv { get; set; }

    }
    /// <summary>
    /// Carries only the shop id, product id and product code, a subset of the fields in Products.
    /// </summary>
    public class ProductUpSync
    {
        public int shopid { get; set; }
        public int productid { get; set; }
        public string productcode { get; set; }

    }

    /// <summary>
    /// An ordering-vendor record. shopid is nullable, so a vendor can exist with no shop attached.
    /// </summary>
    public class OrderVendors
    {

        public int ordervendorid { get; set; }

        public int? shopid { get; set; }

        public string vendornumber { get; set; }

        public string vendorname { get; set; }

        public string address1 { get; set; }

        public string address2 { get; set; }

        public string city { get; set; }

        public string statecode { get; set; }

        public string zip { get; set; }

        public string countrycode { get; set; }

        public string workphone { get; set; }
        public string faxphone { get; set; }

        public string email { get; set; }

        public string contactname { get; set; }

        public bool uploadpo { get; set; }

        public bool uploadreceipt { get; set; }

        public bool downloadconf { get; set; }

        public bool nopofraction { get; set; }

        public bool singleporeceive { get; set; }

        public bool productidspace { get; set; }

        public bool vendoruomlen { get; set; }

        public bool productuom { get; set; }

        public string productuomchar { get; set; }

        public string communicationid { get; set; }

        public string sharedsecret { get; set; }

        public string password { get; set; }

        public string comment { get; set; }

        public string topartnerid { get; set; }

        /// <summary>
        /// Not nullable: if never assigned it reads as the type's default value, while dateupdated
        /// stays null when unset.
        /// </summary>
        public DateTimeOffset datecreated { get; set; }

        public DateTimeOffset? dateupdated { get; set; }

        public bool isactive { get; set; }

        public bool needsync { get; set; }

        public string orderdays { get; set; }

        public string timestring { get; set; }

        public int vendorid { get; set; }

        public bool isdefaultvendor { get; set; }

    }

    /// <summary>
    /// Every property starts initialized, with strings empty rather than null, so a new message can
    /// be read without null checks and reports failure until issuccessful is set to true.
    /// </summary>
    public class APIResultMsg
    {
        public int id { get; set; } = 0;
        public string error { get; set; } = "";
        public string message { get; set; } = "";
        public string messagetype { get; set; } = "";
        public string messagedetails { get; set; } = "";
        public Boolean issuccessful { get; set; } = false;
    }

    /// <summary>
    /// Answer of the sign-in service: the access token and how many seconds it stays valid.
    /// </summary>
    public class APITokenResultMsg
    {
        public string access_token { get; set; } = "";
        /// <summary>
        /// Stays 0 when the answer lacks this value, so a 0 cannot be told apart from a missing
        /// one.
        /// </summary>
        public int expires_in { get; set; } = 0;
    }



}
