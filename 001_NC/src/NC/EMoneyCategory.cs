/*
 * Money categories with explicit values from zero to five, so the numbers stay fixed if the
 * members are reordered.
 */
using UnityEngine;

namespace NC
{
    public enum EMoneyCategory
    {
        Gas         = 0,         
        Shop        = 1,        
        Investigation = 2,
        Tips        = 3,
        Fare        = 4,                
        Costs       = 5
    }
}
