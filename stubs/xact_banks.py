#!/usr/bin/env python3
"""Stand-in for the XACT authoring tool (Windows only): writes plain XACT banks that MonoGame reads.

Content/Coral.xgs holds the categories the game asks for ("Default" for effects, "Music");
Sounds.xwb/.xsb and Music.xwb/.xsb hold one simple cue per name the game plays, each with a
short silent 16-bit mono wave. Run from the repository root: python3 stubs/xact_banks.py
"""
import struct

EFFECTS = ["Air", "BeamBreak", "BeamMake", "BigExplosion", "Boing1", "DirtCrumble", "FireballFast",
           "FireballSlow", "Gasp", "GateClose", "GateOpen", "Inflate", "Jet2", "Meh", "Pop", "Scream",
           "Squish", "Squish2", "Tink", "Woosh"]
MUSIC = ["HymnToHope", "AirPrelude", "LightlessDawn", "FrostWaltz", "Phantasm"]
CATEGORIES = ["Global", "Default", "Music"]
RATE = 22050
SILENCE = bytes(RATE // 5 * 2)  # 0.2 s of 16-bit silence

def header(magic, tool, version):
    # magic, tool version, format version, crc, last modified (low, high), platform
    return magic + struct.pack("<HHHIIB", tool, version, 0, 0, 0, 1)

def settings():
    names = b"".join(n.encode() + b"\0" for n in CATEGORIES)
    cats_offset = 79
    names_offset = cats_offset + 10 * len(CATEGORIES)
    out = header(b"XGSF", 45, 42)
    out += struct.pack("<HHHHHHH", len(CATEGORIES), 0, 0, 0, 0, 0, 0)
    out += struct.pack("<11I", cats_offset, 0, 0, 0, 0, 0, names_offset, 0, 0, 0, 0)
    for _ in CATEGORIES:
        # instances (unlimited), fade in, fade out, instance flags, unknown, volume (0 dB), visibility
        out += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0x02)
    return out + names

def wave_bank(name, count):
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, mono, rate, block align 2, 16 bit
    data_offset = 52 + 92
    play_offset = data_offset + 24 * count
    out = b"WBND" + struct.pack("<ii", 44, 44)
    out += struct.pack("<10i", 52, 92, data_offset, 24 * count, 0, 0, 0, 0, play_offset, len(SILENCE) * count)
    out += struct.pack("<ii", 0, count) + name.encode().ljust(64, b"\0") + struct.pack("<iiiQ", 24, 64, 4, 0)
    for i in range(count):
        out += struct.pack("<iiiiii", 0, fmt - (1 << 32), i * len(SILENCE), len(SILENCE), 0, 0)
    return out + SILENCE * count

def sound_bank(name, cues, category):
    names = b"".join(c.encode() + b"\0" for c in cues)
    bank_names_offset = 74 + 64
    cues_offset = bank_names_offset + 64
    sounds_offset = cues_offset + 5 * len(cues)
    names_offset = sounds_offset + 12 * len(cues)
    out = header(b"SDBK", 45, 43)
    out += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), 1, len(cues), len(names), 0)
    out += struct.pack("<10I", cues_offset, 0, names_offset, 0, 0, 0, bank_names_offset, 0, 0, sounds_offset)
    out += name.encode().ljust(64, b"\0") + name.encode().ljust(64, b"\0")
    for i in range(len(cues)):
        out += struct.pack("<BI", 0, sounds_offset + 12 * i)
    for i in range(len(cues)):
        # simple sound: flags, category, volume (0 dB), pitch, priority, filter, track, wave bank
        out += struct.pack("<BHBhBHHB", 0, category, 0xB4, 0, 0, 0, i, 0)
    return out + names

for path, data in [("Content/Coral.xgs", settings()),
                   ("Content/Sounds.xwb", wave_bank("Sounds", len(EFFECTS))),
                   ("Content/Sounds.xsb", sound_bank("Sounds", EFFECTS, 1)),
                   ("Content/Music.xwb", wave_bank("Music", len(MUSIC))),
                   ("Content/Music.xsb", sound_bank("Music", MUSIC, 2))]:
    with open(path, "wb") as f:
        f.write(data)
