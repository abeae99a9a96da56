/*
 * Runs the UrlReservationModifier program's entry point in-process with the given arguments and
 * captures what it writes to the console. The original writer is restored even if the program
 * throws. The tests compare the exact messages for a valid port, for no argument and for a
 * non-numeric port.
 */
using System;
using System.IO;
using Xunit;

namespace Tests.UrlReservation {
    public class UrlReservationModifierTests {
        static string Run(params string[] args) {
            var main = System.Reflection.Assembly.Load("UrlReservationModifier").EntryPoint;
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try {
                // The entry point takes a string array, so args is wrapped as the single element
                // of the parameter array; Run() passes an empty array.
                main.Invoke(null, new object[] { args });
            } finally {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        [Fact]
        public void ReservesThePort() {
            // Equal compares the whole output, so the message must be written with no trailing
            // newline.
            Assert.Equal("UrlReservation on port 8080 done.", Run("8080"));
        }

        [Fact]
        public void ReportsAMissingPort() {
            Assert.Equal("UrlReservation. Port missing.", Run());
        }

        [Fact]
        public void RefusesABadPort() {
            Assert.StartsWith("Failed UrlReservation. Exception ", Run("abc"));
        }
    }
}
