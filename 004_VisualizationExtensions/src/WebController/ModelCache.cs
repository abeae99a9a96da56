/*
 * Holds model arrays by id in a plain list for ten minutes. Every lookup first purges expired
 * entries so stale arrays are not returned, and adding replaces any entry with the same id and
 * restamps its time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VisualizationExtensions.WebController
{
    class ModelCacheEntry<TId, TModel>
    {
        public TId Id { get; set; }
        public TModel[] ModelList { get; set; }
        /// <summary>
        /// The UTC time the entry was added, not a duration.
        /// </summary>
        public DateTime Age { get; set; }
    }

    class ModelCache<TId, TModel>
    {
        List<ModelCacheEntry<TId, TModel>> cache = new List<ModelCacheEntry<TId, TModel>>();

        public TModel[] GetModelList(TId id)
        {
            RemoveAgedModels();
            // Returns null when no entry with this id remains.
            return cache.Where(e => EqualityComparer<TId>.Default.Equals(e.Id, id))
                .Select(e => e.ModelList).FirstOrDefault();
        }

        public void AddModelList(TId id, TModel[] modelList)
        {
            // ToArray materializes the matches so the list is not modified while the query is
            // still enumerating it.
            var earlier = cache.Where(e => EqualityComparer<TId>.Default.Equals(e.Id, id)).ToArray();
            foreach (var i in earlier)
            {
                cache.Remove(i);
            }

            cache.Add(new ModelCacheEntry<TId, TModel>
            {
                Id = id,
                ModelList = modelList,
                Age = DateTime.UtcNow
            });
        }

        private void RemoveAgedModels()
        {
            // An entry added 10.5 minutes ago is removed; one exactly 10 minutes old stays.
            // Purging only happens on lookup.
            var remove = cache.Where(e => (DateTime.UtcNow - e.Age).TotalMinutes > 10).ToArray();
            foreach (var r in remove)
            {
                cache.Remove(r);
            }
        }


    }
}
