/*
 * Line and ID byte pair with value equality, so two instances holding the same bytes match as
 * dictionary or set keys.
 */
using System;
using System.Xml.Serialization;
namespace NorroVia.Models
{
    class ObjectAddressModel:IEquatable<ObjectAddressModel>
    {

        public byte Line { get; set; }

        public byte ID { get; set; }

        public ObjectAddressModel(byte _l, byte _id)
        {
            Line = _l;
            ID = _id;
        }

        public override bool Equals(object obj)

        {

            // A null argument falls back to object.Equals, which gives false here.
            if (obj == null)

                return base.Equals(obj);

            ObjectAddressModel a = obj as ObjectAddressModel;

            if(a == null)

                return false;

            else

                return Equals(a);

        }


        public bool Equals(ObjectAddressModel other)

        {

            if (other == null)

                return false;
            if (other.ID == ID && other.Line==Line)

                return true;

            else

                return false;
        }



        public override int GetHashCode()

        {

            return (Line<<8) + ID;
        }

    }
}
