/*
 * Console front end for the address chooser. It prints a progress line before the base class
 * searches for services. When more than one service is found, it lists them numbered from 0, reads
 * the user's pick and records it with Choose, then lets the base resolve the address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.InstrumentationService.Contracts
{
    [ExcludeFromCodeCoverage]
    public class ConsoleAddressChooser : ManualOrFirstAvailableAddressChooser
    {
        public ConsoleAddressChooser(IWITecInstrumentationServerFinder SvcFinder) : base(SvcFinder)
        {
        }
        public override void AddServiceTypes(List<string> ServiceTypes)
        {
            Console.WriteLine("Trying to find available Services...");
            base.AddServiceTypes(ServiceTypes);
        }

        public override string ResolveMexAddress()
        {
            // With one service no prompt appears and the base returns that service's address; with
            // none it returns an empty string.
            if (Choices > 1)
            {
                int counter = 0;
                foreach (var service in GetPossibleChoices())
                {
                    Console.WriteLine("{0}: {1}, (Type {2})", counter++, service.ServiceName, service.Typename);
                }
                Console.Write("Enter Number of Service to use: ");
                var s = Console.ReadLine();
                if (s == null)
                    return string.Empty;

                // A non-numeric entry leaves choice at 0, so the first listed service is used. A
                // number outside 0..Choices-1, or end of input, gives an empty address.
                int.TryParse(s, out var choice);
                if (choice < 0 || choice >= Choices)
                    return string.Empty;
                Choose(choice);
            }
            return base.ResolveMexAddress();
        }
    }
}
