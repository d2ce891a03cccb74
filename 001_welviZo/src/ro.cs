/*
 * Defines repair-order data in two forms. invoicemodel with its invoiceitemmodel lines, and rolist
 * with its flat ro entries, are plain models whose members start empty, zero or true. The Supplier
 * classes map an XML document for XmlSerializer. The root Supplier element contains DataInterface,
 * then ROData, which holds ShopInfo and RepairOrders. RepairOrders holds ROCount and repeated RO
 * elements, and each RO carries VehicleInfo, Estimator, a MaterialTypes list of MaterialInfo and a
 * LaborTypes list of LaborInfo, where each LaborInfo may carry TechInfo. Element names follow
 * property names unless an attribute overrides them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace welviZo
{
    /// <summary>
    /// One invoice with its line items. shopid, billid and invcstatus start at 0 and every string
    /// starts empty, so a new instance never yields null text until a caller assigns one.
    /// </summary>
    public class invoicemodel
    {
        public int shopid { get; set; } = 0;
        public int billid { get; set; } = 0;
        public string roheaderid { get; set; } = "";
        public string roid { get; set; } = "";
        public int invcstatus { get; set; } = 0;
        public string caryear { get; set; } = "";
        public string carmodel { get; set; } = "";
        public string carmake { get; set; } = "";
        public string rocomment { get; set; } = "";
        public string insurancename { get; set; } = "";
        public string vin { get; set; } = "";
        public string bodystyle { get; set; } = "";
        public string trimcode { get; set; } = "";
        public string trimpackage { get; set; } = "";
        /// <summary>
        /// This is the only date held as a DateTime here, while the other three dates are strings.
        /// An unset rodate stays DateTime.MinValue.
        /// </summary>
        public DateTime rodate { get; set; }
        public string datecreated { get; set; } = "";
        public string dateprinted { get; set; } = "";
        public string dateupdated { get; set; } = "";
        /// <summary>
        /// Hours start at 0, and isactive starts true, so a fresh invoice counts as active until a
        /// caller clears it.
        /// </summary>
        public decimal bodyhrs { get; set; } = 0;
        public decimal refinishhrs { get; set; } = 0;
        public bool isactive { get; set; } = true;
        /// <summary>
        /// This is a public field rather than a property, created as an empty list so callers can
        /// add lines straight away.
        /// </summary>
        public List<invoiceitemmodel> items = new List<invoiceitemmodel>();
    }
    /// <summary>
    /// One invoice line: product, location, technician, quantity, billable flag and line number,
    /// defaulting to zero, empty text and false.
    /// </summary>
    public class invoiceitemmodel
    {
        public int productid { get; set; } = 0;
        public string uselocationid { get; set; } = "";
        public string techid { get; set; } = "";
        public int qty { get; set; } = 0;
        public bool isbillable { get; set; } = false;
        public int linenumber { get; set; } = 0;
    }
    /// <summary>
    /// Groups ro entries under one shop. ros starts as an empty list, and shopid, which has no
    /// initializer, starts at 0.
    /// </summary>
    public class rolist
    {
        public int shopid { get; set; }
        public string shopname { get; set; } = "";
        public string accountnumber { get; set; } = "";
        public List<ro> ros { get; set; } = new List<ro>();
    }
    /// <summary>
    /// Flat form of one repair order in which every text member starts empty and the labor amounts
    /// are kept as text. The names ending in "field" match the backing-field names of
    /// SupplierDataInterfaceRODataRepairOrdersRO.
    /// </summary>
    public class ro
    {
        public decimal salestaxtotalfield { get; set; }
        public decimal grosstotalfield { get; set; }
        public string ronumber { get; set; } = "";
        public string insurancecompanynamefield { get; set; } = "";
        public string jobnumber { get; set; } = "";
        public string vehiclevin { get; set; } = "";
        public string vehicleyear { get; set; } = "";
        public string vehiclemake { get; set; } = "";
        public string vehiclemodel { get; set; } = "";
        public string bodystyle { get; set; } = "";
        public string engine { get; set; } = "";
        public string mileage { get; set; } = "";
        public string colorinterior { get; set; } = "";
        public string colorexterior { get; set; } = "";
        public string trimcode { get; set; } = "";
        public string trimpkg { get; set; } = "";
        public string estimator { get; set; } = "";
        public string laborbody { get; set; } = "";
        public string laborrefinish { get; set; } = "";
    }

    /// <summary>
    /// Holds the technician for one LaborInfo. AnonymousType = true, used on every class below,
    /// tells XmlSerializer to describe the type inline within its parent instead of as a named
    /// schema type. Element names still come from the properties.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersROLaborInfoTechInfo
    {
        private object techIDField;

        private string techNameField;

        /// <summary>
        /// Declared as object, so the serializer applies no fixed type to the ID and callers must
        /// check what it holds before using it.
        /// </summary>
        public object TechID
        {
            get
            {
                return this.techIDField;
            }
            set
            {
                this.techIDField = value;
            }
        }

        public string TechName
        {
            get
            {
                return this.techNameField;
            }
            set
            {
                this.techNameField = value;
            }
        }
    }

    /// <summary>
    /// Identifies the shop that the repair orders in the document belong to.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataShopInfo
    {
        /// <summary>
        /// Because this is a uint, the ShopID element must hold a whole number from 0 to
        /// 4294967295. A negative or non-numeric value such as -1 makes deserialization fail.
        /// </summary>
        private uint shopIDField;

        private string shopNameField;

        /// <summary>
        /// Kept as text, so the account number is preserved exactly as written, including any
        /// leading zeros or letters.
        /// </summary>
        private string shopAccountNumberField;

        public uint ShopID
        {
            get
            {
                return this.shopIDField;
            }
            set
            {
                this.shopIDField = value;
            }
        }

        public string ShopName
        {
            get
            {
                return this.shopNameField;
            }
            set
            {
                this.shopNameField = value;
            }
        }

        public string ShopAccountNumber
        {
            get
            {
                return this.shopAccountNumberField;
            }
            set
            {
                this.shopAccountNumberField = value;
            }
        }
    }

    /// <summary>
    /// All thirteen vehicle members are strings, so year, mileage and production date are kept
    /// exactly as written in the XML, with no parsing or range checks.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersROVehicleInfo
    {
        private string vINField;

        private string yearField;

        private string makeField;

        private string modelField;

        private string bodyStyleField;

        private string engineField;

        private string mileageInField;

        private string productionDateField;

        private string exteriorColorField;

        private string interiorColorField;

        private string paintCodeField;

        private string trimCodeField;

        private string trimPackageField;

        public string VIN
        {
            get
            {
                return this.vINField;
            }
            set
            {
                this.vINField = value;
            }
        }

        public string Year
        {
            get
            {
                return this.yearField;
            }
            set
            {
                this.yearField = value;
            }
        }

        public string Make
        {
            get
            {
                return this.makeField;
            }
            set
            {
                this.makeField = value;
            }
        }

        public string Model
        {
            get
            {
                return this.modelField;
            }
            set
            {
                this.modelField = value;
            }
        }

        public string BodyStyle
        {
            get
            {
                return this.bodyStyleField;
            }
            set
            {
                this.bodyStyleField = value;
            }
        }

        public string Engine
        {
            get
            {
                return this.engineField;
            }
            set
            {
                this.engineField = value;
            }
        }

        public string MileageIn
        {
            get
            {
                return this.mileageInField;
            }
            set
            {
                this.mileageInField = value;
            }
        }

        public string ProductionDate
        {
            get
            {
                return this.productionDateField;
            }
            set
            {
                this.productionDateField = value;
            }
        }

        public string ExteriorColor
        {
            get
            {
                return this.exteriorColorField;
            }
            set
            {
                this.exteriorColorField = value;
            }
        }

        public string InteriorColor
        {
            get
            {
                return this.interiorColorField;
            }
            set
            {
                this.interiorColorField = value;
            }
        }

        public string PaintCode
        {
            get
            {
                return this.paintCodeField;
            }
            set
            {
                this.paintCodeField = value;
            }
        }

        public string TrimCode
        {
            get
            {
                return this.trimCodeField;
            }
            set
            {
                this.trimCodeField = value;
            }
        }

        public string TrimPackage
        {
            get
            {
                return this.trimPackageField;
            }
            set
            {
                this.trimPackageField = value;
            }
        }
    }

    /// <summary>
    /// One material charge on a repair order. Rate and Total are decimals, so a missing element
    /// leaves 0 and text that is not a number makes deserialization fail.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersROMaterialInfo
    {
        private string typeField;

        private string descriptionField;

        private decimal rateField;

        private decimal totalField;

        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public decimal Rate
        {
            get
            {
                return this.rateField;
            }
            set
            {
                this.rateField = value;
            }
        }

        public decimal Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }
    }

    /// <summary>
    /// One labor charge on a repair order, with the technician in TechInfo, which stays null when
    /// the XML has no TechInfo element.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersROLaborInfo
    {
        private string typeField;

        private string descriptionField;

        /// <summary>
        /// Rate, Hours and Total are stored as read and nothing is computed from them. For 2 hours
        /// at a rate of 50, the XML itself must carry a Total of 100.
        /// </summary>
        private decimal rateField;

        private decimal hoursField;

        private decimal totalField;

        private SupplierDataInterfaceRODataRepairOrdersROLaborInfoTechInfo techInfoField;

        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        public decimal Rate
        {
            get
            {
                return this.rateField;
            }
            set
            {
                this.rateField = value;
            }
        }

        public decimal Hours
        {
            get
            {
                return this.hoursField;
            }
            set
            {
                this.hoursField = value;
            }
        }

        public decimal Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }

        public SupplierDataInterfaceRODataRepairOrdersROLaborInfoTechInfo TechInfo
        {
            get
            {
                return this.techInfoField;
            }
            set
            {
                this.techInfoField = value;
            }
        }
    }

    /// <summary>
    /// Estimator of one repair order, made of an ID of open type and a name.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersROEstimator
    {
        /// <summary>
        /// Like TechID, this is typed as object, so no conversion to a number or string is declared
        /// for it.
        /// </summary>
        private object estimatorIDField;

        private string estimatorNameField;

        public object EstimatorID
        {
            get
            {
                return this.estimatorIDField;
            }
            set
            {
                this.estimatorIDField = value;
            }
        }

        public string EstimatorName
        {
            get
            {
                return this.estimatorNameField;
            }
            set
            {
                this.estimatorNameField = value;
            }
        }
    }

    /// <summary>
    /// One repair order. VehicleIn is a DateTime and must use the XML dateTime format, while
    /// VehicleOut is a string and accepts any text, including an empty element.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrdersRO
    {
        private string rONumberField;

        private string insuranceCompanyNameField;

        private string jobNumberField;

        /// <summary>
        /// Stays DateTime.MinValue when the VehicleIn element is absent.
        /// </summary>
        private System.DateTime vehicleInField;

        private string vehicleOutField;

        /// <summary>
        /// The tax and gross totals are not derived from the material or labor lines; whatever the
        /// XML holds is kept.
        /// </summary>
        private decimal salesTaxTotalField;

        private decimal grossTotalField;

        private SupplierDataInterfaceRODataRepairOrdersROVehicleInfo vehicleInfoField;

        private SupplierDataInterfaceRODataRepairOrdersROEstimator estimatorField;

        private SupplierDataInterfaceRODataRepairOrdersROMaterialInfo[] materialTypesField;

        private SupplierDataInterfaceRODataRepairOrdersROLaborInfo[] laborTypesField;

        public string RONumber
        {
            get
            {
                return this.rONumberField;
            }
            set
            {
                this.rONumberField = value;
            }
        }

        public string InsuranceCompanyName
        {
            get
            {
                return this.insuranceCompanyNameField;
            }
            set
            {
                this.insuranceCompanyNameField = value;
            }
        }

        public string JobNumber
        {
            get
            {
                return this.jobNumberField;
            }
            set
            {
                this.jobNumberField = value;
            }
        }

        public System.DateTime VehicleIn
        {
            get
            {
                return this.vehicleInField;
            }
            set
            {
                this.vehicleInField = value;
            }
        }

        public string VehicleOut
        {
            get
            {
                return this.vehicleOutField;
            }
            set
            {
                this.vehicleOutField = value;
            }
        }

        public decimal SalesTaxTotal
        {
            get
            {
                return this.salesTaxTotalField;
            }
            set
            {
                this.salesTaxTotalField = value;
            }
        }

        public decimal GrossTotal
        {
            get
            {
                return this.grossTotalField;
            }
            set
            {
                this.grossTotalField = value;
            }
        }

        public SupplierDataInterfaceRODataRepairOrdersROVehicleInfo VehicleInfo
        {
            get
            {
                return this.vehicleInfoField;
            }
            set
            {
                this.vehicleInfoField = value;
            }
        }

        public SupplierDataInterfaceRODataRepairOrdersROEstimator Estimator
        {
            get
            {
                return this.estimatorField;
            }
            set
            {
                this.estimatorField = value;
            }
        }

        /// <summary>
        /// MaterialTypes is written as a wrapper element with one MaterialInfo child per entry.
        /// IsNullable = false means null entries are left out instead of being written as nil
        /// elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("MaterialInfo", IsNullable = false)]
        public SupplierDataInterfaceRODataRepairOrdersROMaterialInfo[] MaterialTypes
        {
            get
            {
                return this.materialTypesField;
            }
            set
            {
                this.materialTypesField = value;
            }
        }

        /// <summary>
        /// Uses the same wrapper pattern, so LaborTypes contains one LaborInfo child per entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("LaborInfo", IsNullable = false)]
        public SupplierDataInterfaceRODataRepairOrdersROLaborInfo[] LaborTypes
        {
            get
            {
                return this.laborTypesField;
            }
            set
            {
                this.laborTypesField = value;
            }
        }
    }

    /// <summary>
    /// Holds the repair orders of one document: a declared count plus the RO entries.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceRODataRepairOrders
    {

        /// <summary>
        /// Because this is a byte, ROCount must be 0 to 255 or deserialization fails. Nothing ties
        /// it to the number of RO elements, so ROCount 3 with two RO elements loads as a count of 3
        /// and a two-entry array.
        /// </summary>
        private byte rOCountField;

        private SupplierDataInterfaceRODataRepairOrdersRO[] roField;

        public byte ROCount
        {
            get
            {
                return this.rOCountField;
            }
            set
            {
                this.rOCountField = value;
            }
        }

        /// <summary>
        /// There is no wrapper element here, so each RO is a direct child of RepairOrders. Three
        /// repair orders appear as three sibling RO elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("RO")]
        public SupplierDataInterfaceRODataRepairOrdersRO[] RO
        {
            get
            {
                return this.roField;
            }
            set
            {
                this.roField = value;
            }
        }
    }

    /// <summary>
    /// Carries the shop identity and the repair-order list side by side.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterfaceROData
    {
        private SupplierDataInterfaceRODataShopInfo shopInfoField;

        private SupplierDataInterfaceRODataRepairOrders repairOrdersField;

        public SupplierDataInterfaceRODataShopInfo ShopInfo
        {
            get
            {
                return this.shopInfoField;
            }
            set
            {
                this.shopInfoField = value;
            }
        }

        public SupplierDataInterfaceRODataRepairOrders RepairOrders
        {
            get
            {
                return this.repairOrdersField;
            }
            set
            {
                this.repairOrdersField = value;
            }
        }
    }

    /// <summary>
    /// Sits between the root Supplier element and ROData, holding only that one child.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class SupplierDataInterface
    {
        private SupplierDataInterfaceROData rODataField;

        public SupplierDataInterfaceROData ROData
        {
            get
            {
                return this.rODataField;
            }
            set
            {
                this.rODataField = value;
            }
        }
    }

    /// <summary>
    /// The root element is named Supplier after the class and uses no XML namespace. IsNullable =
    /// false means a null root is not written with xsi:nil.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(IsNullable = false, Namespace = "")]
    public class Supplier
    {
        private SupplierDataInterface dataInterfaceField;

        public SupplierDataInterface DataInterface
        {
            get
            {
                return this.dataInterfaceField;
            }
            set
            {
                this.dataInterfaceField = value;
            }
        }
    }
}
