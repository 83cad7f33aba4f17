/*
 * Static helpers that set, clear or test one bit of a 32-bit unsigned value; set and clear change
 * the caller's variable through ref.
 */
using System;

namespace CommonNamespace
{
   internal class Bits
    {
       public static void SET_BIT(ref uint dest, int bit)   
       {
	       // C# masks a uint shift count to its low five bits, so bit 33 acts as bit 1.
	       dest |= (1U << bit);    
       }
        
       public static void RESET_BIT(ref uint dest, int bit) 
       {    
           
           dest &= ~(1U << bit);     
       }

       public static bool GET_BIT(UInt32  dest, int bit)   
       {
           return (dest & (1U << bit)) != 0 ? true : false;    
       }

    }

}
