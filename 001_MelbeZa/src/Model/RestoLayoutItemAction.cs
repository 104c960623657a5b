/*
 * Describes one action offered on a restaurant layout item and derives its label, icon background
 * and icon name from Type. The three properties use parallel if-chains over the same four types.
 * Any other type falls through to the load-order label, "#009688" and "Cart".
 */
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;

namespace MelbeZa.Model
{
    public class RestoLayoutItemAction
    {
        public RestoLayoutItemActionType Type { get; set; }
        /// <summary>
        /// Labels come from localized resources. A new action type must be added here, in
        /// IconBackground and in Icon, or it shows as load order in all three.
        /// </summary>
        public String Name
        {
            get
            {
                if(Type == RestoLayoutItemActionType.SIT_HERE)
                {
                    return Properties.Resources.sit_here;
                }else if(Type == RestoLayoutItemActionType.BLOCK)
                {
                    return Properties.Resources.block;
                } else if (Type == RestoLayoutItemActionType.UNBLOCK)
                {
                    return Properties.Resources.unblock;
                } else if (Type == RestoLayoutItemActionType.CHANGE_TABLE)
                {
                    return Properties.Resources.change_table;
                }

                return Properties.Resources.load_order;                   
            }
        }
        /// <summary>
        /// Returns one hex colour string per listed type, as text for the view to bind.
        /// </summary>
        public String IconBackground
        {
            get
            {
                if (Type == RestoLayoutItemActionType.SIT_HERE)
                {
                    return "#FF9800";
                }
                else if (Type == RestoLayoutItemActionType.BLOCK)
                {
                    return "#F44336";
                }
                else if (Type == RestoLayoutItemActionType.UNBLOCK)
                {
                    return "#9E9E9E";
                }
                else if (Type == RestoLayoutItemActionType.CHANGE_TABLE)
                {
                    return "#FFC107";
                }

                return "#009688";
            }
        }

        /// <summary>
        /// Icon names are returned as plain strings; the final "Cart" pairs with the load-order
        /// fallback in Name.
        /// </summary>
        public String Icon
        {
            get
            {
                if (Type == RestoLayoutItemActionType.SIT_HERE)
                {
                    return "CheckCircleOutline";
                }
                else if (Type == RestoLayoutItemActionType.BLOCK)
                {
                    return "BlockHelper";
                }
                else if (Type == RestoLayoutItemActionType.UNBLOCK)
                {
                    return "CheckboxBlankCircleOutline";
                }
                else if (Type == RestoLayoutItemActionType.CHANGE_TABLE)
                {
                    return "ShuffleVariant";
                }

                return "Cart";
            }
        }

        
    }
}
