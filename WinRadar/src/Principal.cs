/*
 * Constructing a Principal sets the current thread's principal to a generic identity named
 * "Administrator" in the "administrators" role. It then writes that principal's name,
 * authentication state and authentication type to the console. If setting the principal throws a
 * SecurityException, that is reported and whatever principal the thread already has is printed.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Security;

namespace WinRadar
{
    public class Principal
    {
        public Principal()
        {
            string[] roles = new string[] {"administrators"};
           
                   
            try
            {
                // A non-empty name makes this GenericIdentity report IsAuthenticated as true; "1"
                // becomes its AuthenticationType.
                Thread.CurrentPrincipal = 
                new GenericPrincipal(new GenericIdentity("Administrator","1"),roles);       
            }
            catch (System.Security.SecurityException S)
            {        
                Console.WriteLine("{0}: Permission to set Principal is denied.",
                    S.GetType().Name);
            }

            IPrincipal p = Thread.CurrentPrincipal;
            Console.WriteLine("Name: {0}\r\n" + 
                              "IsAuthenticated: {1}\r\n" +
                              "AuthenticationType: {2}",
                p.Identity.Name,
                p.Identity.IsAuthenticated,
                p.Identity.AuthenticationType);
        }
    }
}
