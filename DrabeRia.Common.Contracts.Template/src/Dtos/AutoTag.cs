/*
 * Holds an auto tag, which is an id paired with a formula string.
 */
using System;

namespace DrabeRia.Common.Contracts.Template.Dtos
{
	public class AutoTag
	{
		public Guid Id { get; set; }
		public string Formula { get; set; }
	}
}
