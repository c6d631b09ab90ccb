/*
 * Builds space-separated display strings for person, car owner and car brand records. Each public
 * GetFullName extension joins whatever its private iterator yields, so null or empty parts are
 * dropped instead of leaving double spaces.
 */
using NetVideo.Analytics.SDK;
using System.Collections.Generic;
using System.Linq;

namespace NotificationService.AnalyticsEventProvider
{
    public static class PersonDataExtensions
    {
        /// <summary>
        /// Yields first, middle and last name in that order; for example "Ann", "" and "Lee" yields
        /// "Ann" then "Lee", joined as "Ann Lee".
        /// </summary>
        private static IEnumerable<string> GetNameParts(PersonData person)
        {
            // Ending the sequence here lets a null person produce an empty string rather than
            // throwing.
            if (person == null)
            {
                yield break;
            }

            if (!string.IsNullOrEmpty(person.FirstName))
            {
                yield return person.FirstName;
            }

            if (!string.IsNullOrEmpty(person.MiddleName))
            {
                yield return person.MiddleName;
            }

            if (!string.IsNullOrEmpty(person.LastName))
            {
                yield return person.LastName;
            }
        }

        private static IEnumerable<string> GetNameParts(CarOwner owner)
        {
            if (owner == null)
            {
                yield break;
            }

            if (!string.IsNullOrEmpty(owner.FirstName))
            {
                yield return owner.FirstName;
            }

            if (!string.IsNullOrEmpty(owner.MiddleName))
            {
                yield return owner.MiddleName;
            }

            if (!string.IsNullOrEmpty(owner.LastName))
            {
                yield return owner.LastName;
            }
        }

        /// <summary>
        /// Yields brand before model, skipping either when null or empty.
        /// </summary>
        private static IEnumerable<string> GetBrandParts(CarBrandModel model)
        {
            if (model == null)
            {
                yield break;
            }

            if (!string.IsNullOrEmpty(model.Brand))
            {
                yield return model.Brand;
            }

            if (!string.IsNullOrEmpty(model.Model))
            {
                yield return model.Model;
            }
        }

        /// <summary>
        /// When no parts are yielded, string.Join returns an empty string, never null.
        /// </summary>
        public static string GetFullName(this PersonData person) => string.Join(" ", GetNameParts(person));

        public static string GetFullName(this CarOwner owner) => string.Join(" ", GetNameParts(owner));

        public static string GetFullName(this CarBrandModel model) => string.Join(" ", GetBrandParts(model));
    }
}
