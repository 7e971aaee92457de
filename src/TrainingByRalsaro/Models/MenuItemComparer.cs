/*
 * Sorts menu items in ascending order of Order, and equal values compare as 0; a null item throws
 * when its Order is read.
 */
using System;
using System.Collections.Generic;
using TrainingByRalsaro.ViewModels;

namespace TrainingByRalsaro.Models
{
    public class MenuItemComparer : IComparer<MenuItemViewModel>
    {
        public int Compare(MenuItemViewModel x, MenuItemViewModel y)
        {
            return x.Order.CompareTo(y.Order);
        }
    }
}
