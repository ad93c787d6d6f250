#!/usr/bin/env python3
"""Writes the blank placeholder art: one flat, opaque PNG for every texture that src/Tex.cs loads,
sized as the game's draw calls sample it, and Content.mgcb listing them with the font.
Run from the repository root: python3 Content/placeholders.py
"""
import re, struct, zlib

SIZES = {"Canvas": (512, 512), "Buttons": (128, 32), "LargeSelector": (360, 80), "Tutorial": (1280, 384),
         "GlobeHealth": (96, 48), "GlobeMana": (96, 48), "SunMoon": (144, 72), "Flame": (256, 32),
         "Log": (160, 32), "Stalag": (256, 256), "LavaRed": (256, 256), "Selector": (128, 64),
         "SpikeAround": (96, 96), "Switch": (128, 64), "ProgressBar": (256, 24), "PlayerWings": (512, 128),
         "BodyHead": (64, 64), "BodyHeadDead": (64, 64), "BodyTop": (64, 48), "BodyMid": (64, 48),
         "BodyBelly": (32, 48), "BodyBot": (64, 48), "BodyArm": (40, 16), "BodyArmLower": (40, 12),
         "Title": (192, 108), "StoryBackground": (192, 108), "Background": (192, 108)}
COLOURS = {"White": (255, 255, 255), "Title": (24, 40, 72), "StoryBackground": (200, 190, 150),
           "Background": (40, 60, 90), "StoneBrown": (210, 180, 140), "DirtBrown": (165, 42, 42),
           "BrickSand": (210, 180, 140), "LavaGreen": (0, 255, 0), "LavaRed": (255, 0, 0),
           "BrickSandCrumple": (250, 128, 114), "GrassTex": (0, 128, 0), "Water": (0, 0, 255),
           "PostStone": (210, 180, 140), "StoneBrownBevel": (210, 180, 140), "Glass": (0, 255, 255),
           "Vine": (128, 255, 0), "Canvas": (180, 180, 180), "BodyHead": (240, 200, 160),
           "BodyHeadDead": (150, 150, 150), "BodyTop": (60, 160, 90), "BodyMid": (60, 160, 90),
           "BodyBelly": (200, 230, 150), "BodyBot": (60, 160, 90), "BodyArm": (240, 200, 160),
           "BodyArmLower": (240, 200, 160), "PlayerWings": (230, 230, 255), "Coin": (255, 215, 0),
           "Key": (255, 255, 255), "Health": (255, 40, 40), "Mana": (40, 200, 255), "Amulet": (255, 200, 0)}

def png(width, height, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    raw = (b"\0" + bytes(rgb) * width) * height
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))

names = re.findall(r'Load<Texture2D>\("(\w+)"\)', open("src/Tex.cs").read())
mgcb = open("Content/Content.mgcb").read().split("#---------------------------------- Content")[0]
mgcb += "#---------------------------------- Content ---------------------------------#\n"
mgcb += "\n#begin Font.spritefont\n/importer:FontDescriptionImporter\n/processor:FontDescriptionProcessor\n/build:Font.spritefont\n"
for name in names:
    w, h = SIZES.get(name, (64, 64))
    with open("Content/%s.png" % name, "wb") as f:
        f.write(png(w, h, COLOURS.get(name, (128 + len(name) * 37 % 128, 128 + len(name) * 53 % 128, 96))))
    mgcb += "\n#begin %s.png\n/importer:TextureImporter\n/processor:TextureProcessor\n/build:%s.png\n" % (name, name)
open("Content/Content.mgcb", "w").write(mgcb)
