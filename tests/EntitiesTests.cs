using System;
using System.Xml;
using LanriDor.AppMon.Entities;
using Xunit;

public class EntitiesTests
{
	[Fact]
	public void Smoke()
	{
		Assert.Equal(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), System.IO.Path.GetFullPath("../bin").TrimEnd('/'));
	}
}
