using System;
using System.Collections.Generic;
using System.Linq;
using HaspKey;

namespace Norviren.net.HASP
{
    /// <summary>
    /// One feature of the HASP key, with the key's answer for it.
    /// </summary>
    public class MIBERIOFeature
    {
        public int FeatureId { get; private set; }
        public bool IsValid { get; private set; }
        public DateTime ExpirationDate { get; private set; }
        public string Status { get; private set; }

        public MIBERIOFeature(int featureId)
        {
            FeatureId = featureId;
        }

        /// <summary>
        /// Asks the key for the feature and keeps its answer.
        /// </summary>
        public void Init(int featureId)
        {
            FeatureId = featureId;
            var status = Key.Login(featureId, out DateTime expires);
            IsValid = status == KeyStatus.Ok;
            ExpirationDate = expires;
            Status = status.ToString();
        }

        internal bool Expiring => IsValid && ExpirationDate < DateTime.Now.AddDays(30);

        /// <summary>
        /// Every feature that the key holds, each asked for its licence.
        /// </summary>
        internal static IEnumerable<MIBERIOFeature> OnKey()
        {
            Key.GetFeatures(out int[] ids);
            foreach (var id in ids)
            {
                var feature = new MIBERIOFeature(id);
                feature.Init(id);
                yield return feature;
            }
        }

        /// <summary>
        /// The features that the key grants; with onlyExpiring, those whose licence ends within 30 days.
        /// </summary>
        public static MIBERIOFeature[] GetActiveFeatures(bool onlyExpiring)
        {
            return OnKey().Where(f => f.IsValid && (!onlyExpiring || f.Expiring)).ToArray();
        }
    }
}
