using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class LevelTests
{
	readonly ITestOutputHelper output;
	public LevelTests(ITestOutputHelper output) { this.output = output; }

	[Fact]
	public void Diagnose()
	{
		var s = new Session("Generator").Do("wait 900");
		var caves = Session.Find<CaveManager>();
		var tiles = UnityEngine.Object.FindObjectsOfType(typeof(Tile)).Cast<Tile>().ToList();
		output.WriteLine("tiles " + tiles.Count + " surface " + tiles.Count(t => t.isSurface) + " obscured " + tiles.Count(t => t.fullyObscured));
		output.WriteLine("rooms " + UnityEngine.Object.FindObjectsOfType(typeof(RoomInfo)).Length);
		output.WriteLine("enemies " + UnityEngine.Object.FindObjectsOfType(typeof(GelfisScript)).Length + " " + UnityEngine.Object.FindObjectsOfType(typeof(MollumeScript)).Length);
		var player = GameObject.FindWithTag("Player");
		output.WriteLine("player " + (player ? player.transform.position.ToString() : "none") + " ship " + caves.shipObject.position + " loaded " + CaveManager.doneLoading + " tilesToLoad " + CaveManager.tilesToLoad);
		output.WriteLine("markers " + UnityEngine.Object.FindObjectsOfType(typeof(RandomReplace)).Length);
		foreach (var l in s.Lines.Take(30)) output.WriteLine(l);
	}
}
