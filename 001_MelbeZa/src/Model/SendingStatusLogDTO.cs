/*
 * Holds one sending-status event as text and derives an icon name and a hex color from status.
 * Cancelled, rejected and no_driver share one pair, on_hold uses another, and any other value,
 * including null, gets the check-mark pair.
 */
namespace MelbeZa.Model
{
    public class SendingStatusLogDTO
    {
        public string status { get; set; }
        public string fstatus { get; set; }
        public string event_date_time { get; set; }
        public string iconStatus 
        { 
            get 
            {
                if (status=="cancelled" || status=="rejected" || status=="no_driver") 
                {
                    return "CloseCircle";
                }
                else if (status == "on_hold")
                {
                    return "CheckboxBlankCircleOutline";
                }
                return "CheckboxMarkedCircle";
            } 
            // Setting either icon property stores the value in _status, which neither getter
            // reads; the results depend only on status.
            set
            {
                _status = value;
            }
        }
        public string iconColor
        {
            get
            {
                if (status == "cancelled" || status == "rejected" || status == "no_driver")
                {
                    return "#f34239";
                }
                else if (status == "on_hold")
                {
                    return "#9E9E9E";
                }
                return "#01a80a";
                
            }
            set
            {
                _status = value;
            }
        }
        public string _status;
    }
}
