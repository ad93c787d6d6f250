#!/usr/bin/env python3
"""Writes Data/Level1.dat in the format World.LoadLevel reads: int version, width, height, six ints
per tile in row order (block, texture, breakable, border, item, terrain), then the line count and
per line its type and four floats (pixels). The 96x64 level is centred in the 512x512 world at
(208, 224), so the profile's default spawn (214, 282) is local tile (6, 58).
Run from the repository root: python3 Data/make_level.py
"""
import struct

W, H = 96, 64
# enum values (src/Enumerate.cs) and Tex.BuildArray's texture numbers
NO, YES = 1, 2                                   # MapBlock
BREAK_NO, LOCKED, DIRT = 1, 3, 5                 # MapBreak
BORDER_NONE = 1                                  # TileBorder
NONE, AIR, WATER, LAVA = 1, 2, 3, 6              # MapTerrain
STONE, DIRT_BROWN, LAVA_RED, WATER_TEX = 1, 2, 5, 8
ITEMS = {"Health": 2, "Mana": 3, "FlameElemental": 4, "Flower": 6, "HealthMax": 10, "ManaMax": 11,
         "Tail": 12, "Amulet": 13, "Zombie": 20, "Gate": 26, "Coin": 27, "PortalBlue": 28,
         "TailSpikes": 33, "ManaSpring": 38, "RapidFire": 42, "ManaShield": 46, "PortalRed": 50,
         "Key1": 52, "Key2": 53}

tiles = {}
for y in range(H):
    for x in range(W):
        room = 1 <= x <= 70 and 40 <= y <= 58
        tiles[x, y] = [NO, 0, BREAK_NO, BORDER_NONE, 1, AIR] if room else [YES, STONE, BREAK_NO, BORDER_NONE, 1, NONE]

def item(x, y, name):
    tiles[x, y][4] = ITEMS[name]

item(6, 58, "PortalBlue")
for i, name in enumerate(["Coin", "Health", "Mana", "HealthMax", "ManaMax", "Tail", "Amulet", "RapidFire",
                          "TailSpikes", "ManaSpring", "ManaShield", "Key1", "Key2"]):
    item(10 + 2 * i, 58, name)
item(36, 58, "Flower")
for y, key in [(57, "Key1"), (58, "Key2")]:     # a locked door for each key
    tiles[40, y] = [YES, STONE, LOCKED, BORDER_NONE, ITEMS[key], NONE]
item(46, 55, "Gate")                            # the gate hangs four tiles down from its marker
item(44, 46, "FlameElemental")
for x in range(50, 53):
    for y in range(55, 59):
        tiles[x, y] = [YES, DIRT_BROWN, DIRT, BORDER_NONE, 1, NONE]
for x in range(54, 59):
    for y in range(59, 62):
        tiles[x, y] = [NO, WATER_TEX, BREAK_NO, BORDER_NONE, 1, WATER]
for x in range(61, 64):
    tiles[x, 59] = [NO, LAVA_RED, BREAK_NO, BORDER_NONE, 1, LAVA]
item(66, 58, "Zombie")
item(68, 58, "PortalRed")

lines = [(2, 8 * 64, 52 * 64, 14 * 64, 52 * 64),      # Grass ledge
         (3, 24 * 64, 50 * 64, 32 * 64, 48 * 64)]     # Log ramp

out = struct.pack("<iii", 1, W, H)
for y in range(H):
    for x in range(W):
        out += struct.pack("<6i", *tiles[x, y])
out += struct.pack("<i", len(lines))
for line in lines:
    out += struct.pack("<i4f", *line)
open("Data/Level1.dat", "wb").write(out)
