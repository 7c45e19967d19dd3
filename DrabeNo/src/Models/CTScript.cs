/*
 * Task subtype whose private constructor sets Type to the CTSCRIPT code.
 */
using System;
using DrabeNo.Enums;

namespace DrabeNo.Models
{
    public class CTScript : Task
    {
        private CTScript() : base(){
            this.Type = (int)ObjectType.CTSCRIPT;
        }
    }
}
