/*
 * Pack record from the service that combines catalogue fields with per-user subscription fields
 * such as price, begin and end. It extends BaseViewModel so the UI can follow changes. Only paid
 * and end raise change notifications; the other members are plain properties filled by
 * deserialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class Pack : BaseViewModel
    {
        public int? id { get; set; }
        public string name_ru { get; set; }
        public string description_ru { get; set; }
        public string duration { get; set; }
        public string name_en { get; set; }
        public string description_en { get; set; }
        public bool? hidden { get; set; }
        public string image { get; set; }
        public bool? adult { get; set; }
        public int? type { get; set; }
        public bool? is_promo { get; set; }
        public string promo_desc{ get; set; }
        public int? cancel_period { get; set; }
        public string color { get; set; }
        public bool? is_base { get; set; }
        public bool? archived { get; set; }
        public string pack_desc { get; set; }
        public string promo_price { get; set; }
        public string promo_description { get; set; }
        public string promo_btn_text { get; set; }
        public int? promo_period { get; set; }
        public string typeDescr { get; set; }
        public List<ConfigChannel> channels { get; set; }
        public int payment_type { get; set; }
        public string identifier { get; set; }

        [JsonIgnore]
        private bool _paid;
        /// <summary>
        /// Notifies under the lower-case name "paid", the same as the property, so bindings to paid
        /// refresh.
        /// </summary>
        public bool paid 
        { 
            get => _paid;
            set 
            { 
                _paid = value;
                OnPropertyChanged("paid");
            } 
        }
        public string price { get; set; }
        public bool promo_available { get; set; }
        public int? pack_id { get; set; }
        public int? begin { get; set; }

        /// <summary>
        /// Nullable, so an absent end stays null rather than reading as zero.
        /// </summary>
        private int? _end;
        public int? end 
        { 
            get => _end;
            set 
            { 
                _end = value;
                OnPropertyChanged("end");
            } 
        }
        /// <summary>
        /// Typed as object, so it takes whatever JSON value arrives without a fixed type.
        /// </summary>
        public object cancel_available { get; set; }
        public bool? unsubscribe { get; set; }
        public bool? autopay { get; set; }
        /// <summary>
        /// Also typed as object.
        /// </summary>
        public object pack_identifier { get; set; }
    }
}
