/*
 * Holds a checkout identifier together with the time until which that checkout remains available.
 */
using Valdanix.MsiAppInstaller;
using System;

namespace Ac.Licensing.Models
{
	public class AvailableCheckout
	{
		public string Id { get; set; } 
		public DateTime AvailableUntil { get; set; } 
 
	}
}
