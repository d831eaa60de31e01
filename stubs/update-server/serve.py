#!/usr/bin/env python3
"""Stand-in for the maker's update server.

Lays out in www/ the feed (feed.xml) and the files it links: presets files (the version string as
.NET's BinaryWriter writes it, no rows), a zip, a reference file, a firmware file and a
ServiceSoftware upgrade (a copy of the built ServiceSoftware.exe). Points the launcher's UpdateFeed
setting of that ServiceSoftware.exe (Mono's user.config) at http://127.0.0.1:8765/feed.xml, and
serves www/ with `python3 -m http.server --bind 127.0.0.1 8765`.

    python3 stubs/update-server/serve.py [path/to/ServiceSoftware.exe]
"""
import hashlib, os, shutil, sys, zipfile
import xml.etree.ElementTree as ET

PORT = 8765
HERE = os.path.dirname(os.path.abspath(__file__))
WWW = os.path.join(HERE, 'www')
EXE = os.path.abspath(sys.argv[1] if len(sys.argv) > 1 else
                      os.path.join(HERE, '..', '..', 'bin', 'Debug', 'net48', 'ServiceSoftware.exe'))
FEED = 'http://127.0.0.1:%d/feed.xml' % PORT


def net_string(text):
    data = text.encode('utf-8')
    return bytes([len(data)]) + data  # 7-bit length prefix, short strings only


def lay_out():
    os.makedirs(WWW, exist_ok=True)
    for name in ('feed.xml', 'news.txt'):
        shutil.copy(os.path.join(HERE, name), WWW)
    with open(os.path.join(WWW, 'PresetsEchosounder_R1.05.ep'), 'wb') as f:
        f.write(net_string('1.05'))
    with open(os.path.join(WWW, 'PresetsTransducer_R1.05.tp'), 'wb') as f:
        f.write(net_string('1.05'))
    with zipfile.ZipFile(os.path.join(WWW, 'SkipperTools_R1.2.zip'), 'w') as z:
        z.writestr('SkipperTools.txt', 'Skipper tools 1.2 (stand-in file from the update server stand-in)\n')
        z.writestr('SkipperTools/readme.txt', 'Skipper tools 1.2, read me (stand-in)\n')
    with open(os.path.join(WWW, 'Reference50kHz_R1.10.trm'), 'wb') as f:
        f.write(b'stand-in reference measurement 1.10\n')
    with open(os.path.join(WWW, 'EttFirmware_R1.10.hex'), 'w') as f:
        f.write(':00000001FF\n')
    if os.path.exists(EXE):
        shutil.copy(EXE, os.path.join(WWW, 'ServiceSoftware_R1.200.exe'))


def point_setting():
    """Mono keeps user settings in ~/.local/share/<company>/<exe>_Url_<sha1 of file://path>/user.config;
    with no company attribute the company is the namespace of Main's class, GALTAVEX."""
    url_hash = hashlib.sha1(('file://' + EXE).encode('utf-8')).hexdigest()
    folder = os.path.join(os.path.expanduser('~/.local/share/GALTAVEX'),
                          os.path.basename(EXE) + '_Url_' + url_hash)
    path = os.path.join(folder, 'user.config')
    os.makedirs(folder, exist_ok=True)
    section = 'GALTAVEX.Settings.SelectTestFormSettings'
    if os.path.exists(path):
        root = ET.parse(path).getroot()
    else:
        root = ET.Element('configuration')
    sections = root.find('configSections')
    if sections is None:
        sections = ET.Element('configSections')
        root.insert(0, sections)
    group = sections.find("sectionGroup[@name='userSettings']")
    if group is None:
        group = ET.SubElement(sections, 'sectionGroup', name='userSettings',
                              type='System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089')
    if group.find("section[@name='%s']" % section) is None:
        ET.SubElement(group, 'section', name=section, requirePermission='false',
                      type='System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089')
    user = root.find('userSettings')
    if user is None:
        user = ET.SubElement(root, 'userSettings')
    settings = user.find(section)
    if settings is None:
        settings = ET.SubElement(user, section)
    setting = settings.find("setting[@name='UpdateFeed']")
    if setting is None:
        setting = ET.SubElement(settings, 'setting', name='UpdateFeed', serializeAs='String')
        ET.SubElement(setting, 'value')
    setting.find('value').text = FEED
    ET.ElementTree(root).write(path, encoding='utf-8', xml_declaration=True)
    print('UpdateFeed of %s set to %s (%s)' % (EXE, FEED, path))


if __name__ == '__main__':
    lay_out()
    point_setting()
    os.chdir(WWW)
    os.execvp(sys.executable, [sys.executable, '-m', 'http.server', '--bind', '127.0.0.1', str(PORT)])
