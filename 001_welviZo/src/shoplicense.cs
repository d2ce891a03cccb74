/*
 * Plain record linking a distributor, shop and facility to a license key, level and feature flags,
 * with validity and access dates held as text.
 */
using System;

namespace welviZo
{
    public class shoplicense
    {
        public int distributorid { get; set; }
        public int shopid { get; set; }
        public Guid licensekey { get; set; }
        public string licenselevel { get; set; }
        public string datevalidto { get; set; }
        public string lastdateaccessed { get; set; }
        public bool useautoorder { get; set; }
        public bool cccenabled { get; set; }
        public int facilityid { get; set; }
    }
}
