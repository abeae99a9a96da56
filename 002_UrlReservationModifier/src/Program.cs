/*
 * Reads a port from the first argument and reserves the wildcard HTTP URL on it for authenticated
 * users, reporting the outcome on the console.
 */
using System;

namespace UrlReservationModifier {
    class Program {
        static void Main(string[] args) {
            try {
                if (args.Length != 0) {

                    // A non-numeric argument makes int.Parse throw, which the catch below reports
                    // as a failure.
                    var port = int.Parse(args[0]);
                    UrlReservation(port);
                    Console.Write($"UrlReservation on port {port} done.");
                } else {
                    Console.Write("UrlReservation. Port missing.");
                }
            } catch (Exception ex) {
                Console.Write("Failed UrlReservation. Exception " + ex.Message + ".");
            }
        }

        static void UrlReservation(int port) {
            string urlToReserve = $"http://+:{port}/";
            var allow = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null);
            var reservation = new Austin.HttpApi.UrlReservation(urlToReserve);
            reservation.AddSecurityIdentifier(allow);
            reservation.Create();
        }
    }
}
