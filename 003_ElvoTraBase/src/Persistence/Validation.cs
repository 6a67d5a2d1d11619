/*
 * Validates a configuration by collecting its IValidation fields, plus the object itself when it
 * implements IValidation, and running each against one shared ValidationInfo. ThrowIfNotValid
 * turns an invalid outcome into a ConfigurationNotValidException whose message starts with the
 * configuration's type name.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.Base.Persistence
{
    public static class Validation
    {
        public static IValidationResult IsConfigurationValid(object aConfiguration)
        {
            if (aConfiguration == null)
            {
                throw new ArgumentNullException(nameof(aConfiguration));
            }

            List<IValidation> validationList = aConfiguration.ReturnFieldsOfType<IValidation>(true);

            if (aConfiguration is IValidation selfValidationObject)
            {
                validationList.Add(selfValidationObject);
            }

            ValidationInfo validator = new ValidationInfo();
            // All validators write into the same result object, which is returned as the overall
            // outcome.
            validationList.ForEach(x => x.Validate(validator));
            return validator;
        }

        public static void ThrowIfNotValid(object aConfiguration)
        {
            if (aConfiguration == null)
            {
                throw new ArgumentNullException(nameof(aConfiguration));
            }

            var validationResult = IsConfigurationValid(aConfiguration);
            if (!validationResult.IsValid)
            {
                // Example message: "MyApp.Settings - " followed by the collected info text.
                throw new ConfigurationNotValidException(aConfiguration.GetType().ToString() + " - " + validationResult.InfoString);
            }
        }
    }

    public class ConfigurationNotValidException : Exception
    {
        public ConfigurationNotValidException(string message) : base(message)
        {
        }
    }
}
