// Stand-in for the hosts InspectorSync talks to, which can't be had here. It is not the real service.
// On http://localhost:8080: the tenancy registry (GET /api/v1/tenants/{org}/public), the Auth0 sign-in
// service (POST /oauth/ro) and the task service (/api/Inspectors). On 127.0.0.1:389: Active Directory
// as an anonymous LDAP server. All of it comes from the JSON data file named on the command line.
// Usage: node server.js data.json
const fs = require('fs'), http = require('http'), crypto = require('crypto'), ldap = require('ldapjs');

const data = JSON.parse(fs.readFileSync(process.argv[2], 'utf8'));
const base = 'http://localhost:8080/';
const tokens = new Set();
const inspectors = data.inspectors.map(i => withLinks({ ID: crypto.randomUUID(), ...i }));

function withLinks(inspector) {
  inspector.HRef = `${base}api/Inspectors/${inspector.ID}`;
  inspector.Links = [{ Rel: 'Update', HRef: inspector.HRef, Verb: 'Put' }, { Rel: 'Delete', HRef: inspector.HRef, Verb: 'Delete' }];
  return inspector;
}

function same(a, b) {
  return String(a).toLowerCase() === String(b).toLowerCase();
}

function values(entry, attribute) {
  const name = Object.keys(entry).find(key => same(key, attribute));
  return name ? [].concat(entry[name]) : [];
}

// Member of the group directly or through the groups that it is a member of.
function inGroup(entry, attribute, group) {
  return values(entry, attribute).some(dn =>
    same(dn, group) || data.directory.some(parent => same(parent.dn, dn) && inGroup(parent, attribute, group)));
}

function matches(filter, entry) {
  switch (filter.type) {
    case 'AndFilter': return filter.filters.every(clause => matches(clause, entry));
    case 'EqualityFilter': return values(entry, filter.attribute).some(value => same(value, filter.value));
    case 'ExtensibleFilter': return filter.matchingRule === '1.2.840.113556.1.4.1941' && inGroup(entry, filter.attribute, filter.value);
    default: return false;
  }
}

const directory = ldap.createServer();
directory.bind('', (req, res, next) => { res.end(); next(); });
directory.search('', (req, res, next) => {
  for (const { dn, ...attributes } of data.directory) {
    if (matches(req.filter, attributes)) res.send({ dn, attributes });
  }
  res.end();
  next();
});

function services(req, res, body) {
  const url = new URL(req.url, base);
  const send = (status, result) => {
    res.writeHead(status, { 'Content-Type': 'application/json' });
    res.end(result === undefined ? '' : JSON.stringify(result));
  };
  let match;
  if (req.method === 'GET' && (match = url.pathname.match(/^\/api\/v1\/tenants\/([^/]+)\/public$/))) {
    const org = decodeURIComponent(match[1]), tenant = data.tenants[org];
    if (!tenant) return send(404);
    return send(200, {
      tenantId: org, tenantAlias: org, auth0Domain: base,
      services: [{ name: 'TaskServices', auth0AppClientId: tenant.clientId, url: base }]
    });
  }
  if (req.method === 'POST' && url.pathname === '/oauth/ro') {
    const form = new URLSearchParams(body);
    const tenant = Object.values(data.tenants).find(t => t.clientId === form.get('client_id'));
    if (!tenant || tenant.accounts[form.get('username')] !== form.get('password')) {
      return send(401, { error: 'invalid_user_password' });
    }
    const token = crypto.randomBytes(24).toString('hex');
    tokens.add(token);
    return send(200, { id_token: token });
  }
  if (!(match = url.pathname.match(/^\/api\/Inspectors(?:\/([^/]+))?$/))) return send(404);
  if (!tokens.has((req.headers.authorization || '').replace(/^Bearer /, ''))) return send(401);
  const { Upn, DisplayName, LoginType } = body ? JSON.parse(body) : {};
  if (!match[1] && req.method === 'GET') {
    const loginType = url.searchParams.get('LoginType');
    return send(200, inspectors.filter(i => !loginType || i.LoginType === loginType));
  }
  if (!match[1] && req.method === 'POST') {
    const inspector = withLinks({ ID: crypto.randomUUID(), Upn, DisplayName, LoginType });
    inspectors.push(inspector);
    console.log(`added ${Upn} (${DisplayName}, ${LoginType})`);
    return send(201, inspector);
  }
  const index = inspectors.findIndex(i => i.ID === match[1]);
  if (index < 0) return send(404);
  const inspector = inspectors[index];
  if (req.method === 'PUT') {
    Object.assign(inspector, { Upn, DisplayName, LoginType });
    console.log(`updated ${Upn} (${DisplayName}, ${LoginType})`);
    return send(200, inspector);
  }
  if (req.method === 'DELETE') {
    inspectors.splice(index, 1);
    console.log(`removed ${inspector.Upn}`);
    return send(204);
  }
  send(405);
}

const web = http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => body += chunk).on('end', () => services(req, res, body));
});

directory.listen(389, '127.0.0.1', () => web.listen(8080, () => console.log('listening')));
