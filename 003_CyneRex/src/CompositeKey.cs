using System;



internal sealed class CompositeKey : ApiCredentials

{

    private string firstPart;



    private string secondPart;



    public string GetFirstPart()

    {

        return firstPart;

    }



    public void SetFirstPart(string value)

    {

        firstPart = value;

    }



    public string GetSecondPart()

    {

        return secondPart;

    }



    public void SetSecondPart(string value)

    {

        secondPart = value;

    }



    public override bool Equals(object obj)

    {

        if (this == obj)

        {

            return true;

        }

        CompositeKey other = obj as CompositeKey;

        if (other == null)

        {

            return false;

        }

        return base.Equals(other) && GetFirstPart() == other.GetFirstPart() && GetSecondPart() == other.GetSecondPart();

    }



    public override int GetHashCode()

    {

        return HashCombiner.Combine(new object[3]

        {

            base.GetHashCode(),

            GetFirstPart(),

            GetSecondPart()

        });

    }

}
