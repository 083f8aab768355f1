/*
 * Static registry of resource models, kept both in a case-insensitive id map and in a list in
 * insertion order. The static constructor builds None and calls Clear, which empties both and
 * re-adds None, so None gets Order 0 after every clear. Add gives each new id the next Order.
 * Re-adding an existing id replaces the old model, keeps its Order and moves it to the end of the
 * list. Get maps a null id to None and rethrows a missing key with the key in the message.
 */
using System;
using System.Collections.Generic;

namespace AdComm {
public static class Resources {
    // convenience properties for core resources
    public static readonly ResourceModel None;

    // resource list
    public static readonly List<ResourceModel> ResourceList = new List<ResourceModel>();
    /// <summary>
    /// Ids match without regard to case, so "Cash" and "cash" are the same entry.
    /// </summary>
    private static Dictionary<string, ResourceModel> resourceIdMap = new Dictionary<string, ResourceModel>(StringComparer.OrdinalIgnoreCase);
    private static int orderCount = 0;

    static Resources() {
        // populate convenience resouces
        None = new ResourceModel { Id = "None", Singular = string.Empty, Plural = string.Empty, Action = string.Empty, ActionIng = string.Empty };

        // None must exist before Clear runs, because Clear adds it.
        Clear();
    }

    public static void Add(ResourceModel resource) {
        // A duplicate id makes Dictionary.Add throw ArgumentException before Order or the list is
        // touched, which sends it to the replace path below.
        try {
            resourceIdMap.Add(resource.Id, resource);
            resource.Order = orderCount++;
            ResourceList.Add(resource);
        }
        catch (ArgumentException) {
            // Example: None=0, A=1, B=2, then A is added again. The list becomes [None, B, A'], A'
            // keeps Order 1 and orderCount stays at 3.
            var oldEntry = resourceIdMap[resource.Id];
            ResourceList.Remove(oldEntry);
            resourceIdMap[resource.Id] = resource;
            ResourceList.Add(resource);
            resource.Order = oldEntry.Order;
        }
    }

    public static void Clear() {
        ResourceList.Clear();
        resourceIdMap.Clear();
        orderCount = 0;

        Add(None);
    }
    
    public static ResourceModel Get(string id) {
        try {
            return id == null ? None : resourceIdMap[id];
        }
        catch (KeyNotFoundException) {
            throw new KeyNotFoundException(string.Format("Unable to find resource key [{0}]", id));
        }
    }

    public static ResourceModel GetByCurrency(string currencyId) {
        // Returns the first list match, or None if nothing matches. A null currency matches None
        // itself, since None's CurrencyCode is null.
        return ResourceList.Find(v => v.CurrencyCode == currencyId) ?? None;
    }

    /// <summary>
    /// Event carrying a resource and a change amount; subscribers such as the particle presenter
    /// filter on the resource reference.
    /// </summary>
    public struct ResourceUpdateEvent {
        public ResourceModel Resource;
        public double Qty;

        public ResourceUpdateEvent(ResourceModel resource, double qty) {
            Resource = resource;
            Qty = qty;
        }
    }
    
    // represents a stat. also a simple POD struct
    public class ResourceModel : IComparable {
        public string Id;
        public int Order;
        public string Group;
        public string Singular;
        public string Plural;
        public string CurrencyCode; // or UnlockId
        public string Action;
        public string ActionIng;
        public double StartingQty;
        public string RewardDescription;

        public override string ToString() {
            return Id;
        }

        public string ToString(double qty) {
            // Plural for any quantity other than exactly 1, including 0 and 1.5.
            return qty != 1 ? Plural : Singular;
        }

        public string QuantityString(double qty) {
            return string.Format("{0} {1}", qty.CurrencyString(), ToString(qty));
        }

        public int CompareTo(ResourceModel other) {
            // A null other returns -1, so this model sorts before null.
            if (other == null) return -1;
            return Order.CompareTo(other.Order);
        }

        public int CompareTo(object other) {
            return CompareTo(other as ResourceModel);
        }
    }
}
}
