/*
 * Holds two strings, Codigo and Nome, both null until assigned, with no behavior.
 */
using System;

namespace jalriren.entities
{
    public class MotivoCancelamento
    {
        public String Codigo
        {
            get;
            set;
        }

        public String Nome
        {
            get;
            set;
        }
    }
}
