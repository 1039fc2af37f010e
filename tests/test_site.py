# Runs against the site that "bash start.sh test" serves, signing in through stubs/Login.aspx.
import html, re, time, unittest
from http.cookiejar import CookieJar, Cookie
from urllib.error import HTTPError
from urllib.parse import urlencode, urljoin
from urllib.request import build_opener, HTTPCookieProcessor

BASE = 'http://127.0.0.1:8080/'


def setUpModule():
    for _ in range(120):
        try:
            return Browser().get('/')
        except OSError:
            time.sleep(1)


class Browser:
    def __init__(self, language=None):
        self.jar = CookieJar()
        self.opener = build_opener(HTTPCookieProcessor(self.jar))
        if language:
            self.jar.set_cookie(Cookie(0, 'Settings', 'DuoSTATIONLangID=' + language, None, False, '127.0.0.1', False,
                                       False, '/', True, False, None, False, None, None, {}))

    def get(self, url, form=None):
        with self.opener.open(urljoin(BASE, url), urlencode(form).encode() if form else None) as response:
            self.url, self.page = response.url, response.read().decode()
        return self.page

    # Posts the current page's form back, with the hidden fields and the selected list values.
    def post(self, **fields):
        form = dict(re.findall(r'<input type="hidden" name="([^"]+)" id="[^"]*" value="([^"]*)"', self.page))
        for name in re.findall(r'<select name="([^"]+)"', self.page):
            form[name] = self.selected(name)
        form.update(fields)
        action = re.search(r'<form [^>]*action="([^"]*)"', self.page).group(1)
        return self.get(urljoin(self.url, html.unescape(action)), form)

    def choose(self, control, value):
        return self.post(__EVENTTARGET=control, **{control: value})

    def options(self, control):
        return re.findall(r'value="([^"]*)"', self.select(control))

    def selected(self, control):
        return re.search(r'selected="selected" value="([^"]*)"', self.select(control)).group(1)

    def select(self, control):
        return re.search(r'<select name="%s".*?</select>' % control, self.page, re.S).group(0)

    def devices(self):
        return [int(i) for i in re.findall(r"Device\.aspx\?ID=(\d+)&amp;ref=Devices\.aspx&#39;", self.page)]

    def footer(self):
        return re.findall(r'<td>([^<]*)</td>', self.page.split('</tr>')[-2])[6]


def sign_in(name, language=None):
    browser = Browser(language)
    browser.get('/')
    browser.post(txtName=name, txtRoles='', btnLogin='Sign in')
    return browser


def devices_of(name, owner='0', language=None):
    browser = sign_in(name, language)
    browser.get('Devices.aspx?ref=Start.aspx')
    if owner != '0':
        browser.choose('cmbFilterDeviceOwners', owner)
    return browser


class SiteTest(unittest.TestCase):
    def test_start_page_after_sign_in(self):
        browser = Browser()
        browser.get('/')
        self.assertIn('stubs/Login.aspx?ReturnUrl=', browser.url)
        browser.post(txtName='erik', txtRoles='Staff', btnLogin='Sign in')
        self.assertEqual(BASE, browser.url)
        self.assertIn('href="Devices.aspx?ref=Start.aspx"', browser.page)

    def test_session_user_by_name_or_group_and_name(self):
        for name, owners in [('erik', ['0']), ('ACME\\maria', ['0', '1']), ('henrik', ['0', '9']),
                             ('anna', ['0', '1', '9'])]:
            self.assertEqual(owners, devices_of(name).options('cmbFilterDeviceOwners'), name)
        for name in ['BETA\\maria', 'nobody']:
            browser = Browser()
            browser.get('/')
            with self.assertRaises(HTTPError, msg=name):
                browser.post(txtName=name, txtRoles='', btnLogin='Sign in')
            with self.assertRaises(HTTPError, msg=name):
                browser.get('/')

    def test_owner_filter(self):
        self.assertEqual([1, 2, 3], devices_of('erik').devices())
        self.assertEqual([7, 8], devices_of("o'brien").devices())
        self.assertEqual([1, 2, 3, 4, 5], devices_of('maria', '1').devices())
        self.assertEqual(list(range(1, 9)), devices_of('henrik', '9').devices())

    def test_type_filter(self):
        browser = devices_of('henrik', '9')
        for group, devices in [('1', [1, 7]), ('2', [2]), ('3', [4]), ('4', [3]), ('5', [5]), ('9', [6, 8]),
                               ('0', list(range(1, 9)))]:
            browser.choose('cmbFilterDeviceTypes', group)
            self.assertEqual(devices, browser.devices(), group)

    def test_activation_layout_totals_active_debits_under_filter(self):
        browser = devices_of('erik')
        self.assertNotIn('Debitering', browser.page)
        browser.choose('cmbSelectLayout', '1')
        self.assertIn('Debitering aktiv', browser.page)
        self.assertEqual('1550', browser.footer())
        browser.choose('cmbFilterDeviceTypes', '2')
        self.assertEqual('350', browser.footer())
        browser.choose('cmbFilterDeviceTypes', '4')
        self.assertEqual('&nbsp;', browser.footer())
        browser = devices_of("o'brien")
        browser.choose('cmbSelectLayout', '1')
        self.assertEqual('45', browser.footer())

    def test_choices_restored_in_new_session(self):
        browser = devices_of('maria', '1')
        browser.choose('cmbFilterDeviceTypes', '5')
        browser.choose('cmbSelectLayout', '1')
        browser.jar.clear('127.0.0.1', '/', 'ASP.NET_SessionId')
        browser.get('Devices.aspx')
        self.assertEqual(['1', '5', '1'], [browser.selected(c) for c in
                                           ['cmbFilterDeviceOwners', 'cmbFilterDeviceTypes', 'cmbSelectLayout']])
        self.assertEqual([5], browser.devices())

    def test_texts_in_session_language(self):
        page = devices_of('erik', language='en').page
        for text in ['<span id="lblTitle">Devices</span>', 'value="Back"', '>my devices<', '>environment<',
                     '>activation<', '>telefoni<']:
            self.assertIn(text, page)

    def test_device_page_and_back(self):
        browser = devices_of('erik')
        browser.get('Device.aspx?ID=%d&ref=Devices.aspx' % browser.devices()[1])
        self.assertIn('SN-1002', browser.page)
        self.assertNotIn('SN-1001', browser.page)
        browser.post(btnBack='Tillbaka')
        self.assertEqual(BASE + 'Devices.aspx', browser.url)
        browser.post(btnBack='Tillbaka')
        self.assertEqual(BASE + 'Start.aspx', browser.url)


if __name__ == '__main__':
    unittest.main()
