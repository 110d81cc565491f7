/*
 * Carries an ad reward as a type name and an amount.
 */
using System;

namespace RalbeVex.Private
{
	public class AdsReward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}
}
