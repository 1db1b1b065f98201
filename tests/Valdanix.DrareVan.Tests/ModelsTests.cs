using System;
using System.Collections.Generic;
using System.Linq;
using Valdanix.DrareVan.Models;
using Valdanix.DrareVan.Models.ExtensionMethods;
using Xunit;

namespace Valdanix.DrareVan.Tests
{
    [Collection(WebStandIn.Collection)]
    public class ModelsTests
    {
        private static AppModel App(string guid, string shortName, AppCommercialType type = AppCommercialType.Commercial)
            => new AppModel { Guid = guid, AppShortName = shortName, AppCommerceType = type };

        private static ProductModel Product(string guid, string name, bool root, params AppModel[] apps)
        {
            var product = new ProductModel { Guid = guid, Name = name, Type = ProductType.Product, IsRootProduct = root };
            product.Features.AddRange(apps);
            return product;
        }

        [Fact]
        public void LicenceFeaturesFindTheRootProductsThatHoldThem()
        {
            var a = App("a", "AAA");
            var b = App("b", "BBB");
            var c = App("c", "CCC");
            var free = App("f", "FFF", AppCommercialType.Free);
            var ab = Product("ab", "AB", true, a, b, free);
            var cOnly = Product("c", "C", true, c);
            var products = new List<ProductModel> { ab, cOnly };

            Assert.Equal(new[] { "a", "b" }, ab.GetSingleApps(onlyCommercial: true).Select(x => x.Guid));

            var found = products.GetProductsByAppShortNames(new[] { "aaa", "BBB" });
            Assert.Equal(new[] { "ab" }, found.Select(p => p.Guid));

            var withUnknown = products.GetProductsByAppShortNames(new[] { "CCC", "ZZZ" }, true);
            Assert.Contains(withUnknown, p => p.Guid == "c");
            Assert.Contains(withUnknown, p => p.Type == ProductType.LicenseOnly && p.Name == "ZZZ");
        }

        [Fact]
        public void DuplicateProductsLeaveOneOfEachAppSet()
        {
            var a = App("a", "AAA");
            var b = App("b", "BBB");
            var single = Product("p1", "Single", true, a);
            var same = new ProductModel { Guid = "g1", Name = "Group", Type = ProductType.ProductGroup };
            same.Products.Add(Product("p1b", "Single copy", false, a));
            var bigger = Product("p2", "Both", true, a, b);
            var placeholder = new ProductModel { Name = "ZZZ", Type = ProductType.LicenseOnly };

            var list = new List<ProductModel> { single, same, placeholder };
            list.RemoveDuplicateProducts();
            Assert.Equal(2, list.Count);
            Assert.Contains(placeholder, list);

            list = new List<ProductModel> { single, bigger };
            list.RemoveDuplicateProducts();
            Assert.Equal(new[] { bigger }, list);

            var namesake = Product("p3", single.Name, true, a, b); // same name as the duplicate, not one itself
            list = new List<ProductModel> { single, namesake };
            list.RemoveDuplicateProducts();
            Assert.Equal(new[] { namesake }, list);
        }

        [Fact]
        public void ChangelogShowsTheFiveNewestVersions()
        {
            using (var web = new WebStandIn())
            {
                var entries = Enumerable.Range(1, 6).Select(i => $"{{\"version\":\"1.{i}\",\"date\":\"2024-0{i}-01T00:00:00Z\",\"changelog\":[\"change {i}\"]}}");
                web.Write("files/changelog.json", "[" + string.Join(",", entries) + "]");

                string text = new ChangeLogHelper().BuildChangeLog(web.FileUrl("changelog.json") + "?product=x");

                Assert.StartsWith("06/01/2024 -  v.1.6\nchange 6\n", text);
                Assert.Contains("v.1.2\nchange 2", text);
                Assert.DoesNotContain("v.1.1", text);
                Assert.Equal("", new ChangeLogHelper().BuildChangeLog(web.FileUrl("missing.json") + "?product=x"));
            }
        }
    }
}
