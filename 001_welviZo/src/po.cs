/*
 * Entity shapes for purchase orders, annotated with DataAnnotations attributes. poheader holds a
 * shop's order to a vendor with its status, dates and the vendor's response. poconfirmheader holds
 * a confirmation of that order, linked by poheaderid and poid, along with shipping details. Both
 * classes use string keys marked [Key].
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace welviZo
{
    public class poconfirmheader
    {
        /// <summary>
        /// [Required] on a string rejects null and, by default, empty or whitespace text. On
        /// non-nullable members such as shopid, confirmtypeid or dateupdated it never fails,
        /// because a value type cannot be null and defaults to 0 or DateTime.MinValue.
        /// </summary>
        [Key]
        public string poconfirmheaderid { get; set; }
        [Required]
        public long shopid { get; set; }
        [Required]
        public string poheaderid { get; set; }
        [Required]
        public string poid { get; set; }
        [Required]
        public string vendorid { get; set; }
        [Required]
        public string deploymentmode { get; set; }
        [Required]
        public byte confirmtypeid { get; set; }
        public string shipmentid { get; set; }
        /// <summary>
        /// Byte members hold 0 to 255, and making this one nullable lets "no value" stay distinct
        /// from 0.
        /// </summary>
        public byte? rushorderid { get; set; }
        public string popayloadid { get; set; }
        public string shipdescription { get; set; }
        public string shipaddress1 { get; set; }
        public string shipaddress2 { get; set; }
        public string shipcity { get; set; }
        public string shipstate { get; set; }
        public string shipzip { get; set; }
        public string shipcountry { get; set; }
        public string payloadid { get; set; }
        [Required]
        public DateTime dateupdated { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Unlike dateupdated this date is nullable, so an unset client date stays null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? dateclient { get; set; }
    }
    public class poheader
    {
        [Key]
        public string poheaderid { get; set; }
        [Required]
        public long shopid { get; set; }
        [Required]
        public string poid { get; set; }
        [Required]
        public string vendorid { get; set; }
        [Required]
        public DateTime podate { get; set; }
        [Required]
        public byte status { get; set; }
        public string payloadid { get; set; }
        public string vendorconfid { get; set; }
        public DateTime? reqdeliverydate { get; set; }
        public byte? rush { get; set; }
        public DateTime? datevendor { get; set; }
        public DateTime? dateprinted { get; set; }
        [Required]
        public DateTime dateupdated { get; set; }
        public DateTime? dateuploaded { get; set; }
        public string comment { get; set; }
        public string respcode { get; set; }
        public string respmsg { get; set; }
        [Required]
        public string techid { get; set; }
    }
}
