/*
 * Credentials made of a login and a password hash on top of ApiCredentials, compared by value:
 * Equals and GetHashCode both include the base part and both strings.
 */
using System;



internal sealed class CompositeKey : ApiCredentials

{

    private string login;



    private string passwordHash;



    public string GetLogin()

    {

        return login;

    }



    public void SetLogin(string value)

    {

        login = value;

    }



    public string GetPasswordHash()

    {

        return passwordHash;

    }



    public void SetPasswordHash(string value)

    {

        passwordHash = value;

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

        // Strings compare by ordinal value, and the base comparison must also return true;
        // matching login and hash alone are not enough.
        return base.Equals(other) && GetLogin() == other.GetLogin() && GetPasswordHash() == other.GetPasswordHash();

    }



    public override int GetHashCode()

    {

        return HashCombiner.Combine(new object[3]

        {

            base.GetHashCode(),

            GetLogin(),

            GetPasswordHash()

        });

    }

}
