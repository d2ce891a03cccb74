/*
 * Entity shape for one shop's settings: identity and contact details, ordering and receiving
 * options, barcode prefixes, language, and sync flags. Most members carry a DefaultValue
 * attribute.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace welviZo
{
    public class shop
    {
        /// <summary>
        /// [Key] marks shopid as the entity key, and orgid is nullable, so a shop may have no
        /// orgid.
        /// </summary>
        [Key]
        public int shopid { get; set; }
        public int? orgid { get; set; }
        /// <summary>
        /// DefaultValue is metadata only and does not set the property. A new shop has null
        /// strings, 0 for ordcalcmethod, recvleadtime and quotedays, and false for isactive and
        /// needsync, whatever the attributes declare. Serializers that honour the attribute, such
        /// as XmlSerializer, may leave out a member whose value equals the declared default.
        /// </summary>
        [DefaultValue("")]
        public string shopname { get; set; }
        [DefaultValue("")]
        public string city { get; set; }
        [DefaultValue("")]
        public string statecode { get; set; }
        [DefaultValue("")]
        public string postalcode { get; set; }
        [DefaultValue("")]
        public string phonenumber { get; set; }
        [DefaultValue("")]
        public string faxnumber { get; set; }
        [DefaultValue("")]
        public string streetaddress { get; set; }
        [DefaultValue("")]
        public string contactname { get; set; }
        [DefaultValue("")]
        public string email { get; set; }
        /// <summary>
        /// For example, countrycode is null on a new instance, not USA, until something assigns it.
        /// </summary>
        [DefaultValue("USA")]
        public string countrycode { get; set; }
        [DefaultValue((byte)1)]
        public byte ordcalcmethod { get; set; }
        [DefaultValue("")]
        public string distshopcode { get; set; }
        [DefaultValue("")]
        public string distrefcode { get; set; }
        [DefaultValue(false)]
        public bool useautoorder { get; set; }
        [DefaultValue(0)]
        public int timeorderid { get; set; }
        [DefaultValue(false)]
        public bool includeqco { get; set; }
        [DefaultValue(false)]
        public bool includeqoo { get; set; }
        [DefaultValue(false)]
        public bool includeqoq { get; set; }
        [DefaultValue(false)]
        public bool maxordqtywarn { get; set; }
        [DefaultValue(false)]
        public bool useautorecv { get; set; }
        [DefaultValue(false)]
        public bool useccapi { get; set; }
        [DefaultValue((byte)6)]
        public byte recvleadtime { get; set; }
        [DefaultValue(0)]
        public int recvtimeid1 { get; set; }
        [DefaultValue(0)]
        public int recvtimeid2 { get; set; }
        [DefaultValue(0)]
        public int recvtimeid3 { get; set; }
        [DefaultValue("")]
        public string timezonename { get; set; }
        [DefaultValue((byte)10)]
        public byte quotedays { get; set; }
        [DefaultValue("")]
        public string cccode { get; set; }
        [DefaultValue("en")]
        public string langcode { get; set; }
        /// <summary>
        /// The four barcode prefixes declare two-character defaults that differ only in the letter
        /// after the slash.
        /// </summary>
        [DefaultValue("/p")]
        public string barcodepfxprt { get; set; }
        [DefaultValue("/c")]
        public string barcodepfxloc { get; set; }
        [DefaultValue("/i")]
        public string barcodepfxinv { get; set; }
        [DefaultValue("/q")]
        public string barcodepfxqty { get; set; }
        [DefaultValue("")]
        public string appver { get; set; }
        [DefaultValue("")]
        public string notes { get; set; }
        /// <summary>
        /// datecreated cannot be null and starts at DateTimeOffset.MinValue, while dateupdated
        /// stays null until it is set.
        /// </summary>
        public DateTimeOffset datecreated { get; set; }
        public DateTimeOffset? dateupdated { get; set; }
        [DefaultValue(true)]
        public bool isactive { get; set; }
        [DefaultValue(true)]
        public bool needsync { get; set; }
    }
}
