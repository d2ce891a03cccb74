// Stand-in for the product's server (the processor's API and its sign-in service), for this machine only.
// node server.js <port> <data file> <folder>: products and UoM conversions come from the data file;
// what it receives, and what it has handed out, is kept as files in the folder so that a run can be checked.
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const port = Number(process.argv[2] || 5080);
const data = JSON.parse(fs.readFileSync(process.argv[3] || path.join(__dirname, 'products.json'), 'utf8'));
const folder = process.argv[4] || path.join(__dirname, '..', 'serverdata');
fs.mkdirSync(folder, { recursive: true });
const stateFile = path.join(folder, 'state.json');
const state = fs.existsSync(stateFile) ? JSON.parse(fs.readFileSync(stateFile, 'utf8'))
  : { tokens: [], lastdownload: {}, breakoutsdownloaded: [], received: 0 };
const saveState = () => fs.writeFileSync(stateFile, JSON.stringify(state, null, 1));

function keep(kind, body) {
  state.received++;
  fs.writeFileSync(path.join(folder, `${String(state.received).padStart(4, '0')}_${kind}`), body);
  saveState();
}

function reply(res, status, body) {
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(body === undefined ? '' : JSON.stringify(body));
}

const result = (ok, message, messagedetails = '') =>
  ({ id: 0, error: ok ? '' : 'error', message, messagetype: ok ? 'info' : 'error', messagedetails, issuccessful: ok });

// The RO document's RO elements and its shop id; null where it is no Supplier document.
function readRoList(xml) {
  if (!/^\s*(<\?xml[^>]*\?>\s*)?<Supplier[\s>]/.test(xml) || !/<\/Supplier>\s*$/.test(xml)) return null;
  const shop = /<ShopInfo>[\s\S]*?<ShopID>(\d+)<\/ShopID>/.exec(xml);
  const ros = xml.match(/<RO>[\s\S]*?<\/RO>/g) || [];
  return shop ? { shopid: shop[1], ros: ros.length } : null;
}

function route(req, res, body) {
  const url = req.url.replace(/\/+$/, '');
  if (req.method === 'GET' && url === '/generate_204') return reply(res, 204);

  if (req.method === 'POST' && url === '/connect/token') {
    const form = new URLSearchParams(body);
    if (form.get('grant_type') !== 'password') return reply(res, 400, { error: 'unsupported_grant_type' });
    const token = crypto.randomBytes(24).toString('hex');
    state.tokens.push(token);
    saveState();
    return reply(res, 200, { access_token: token, expires_in: 3600, token_type: 'Bearer' });
  }

  if (!url.startsWith('/mmeapi4/')) return reply(res, 404, result(false, 'Not found'));
  const auth = /^Bearer (\S+)$/.exec(req.headers.authorization || '');
  if (!auth || !state.tokens.includes(auth[1])) return reply(res, 401, result(false, 'Unauthorized'));

  let m;
  if (req.method === 'POST' && url === '/mmeapi4/upsync_rolist') {
    const list = readRoList(body);
    if (!list) return reply(res, 200, result(false, 'RO list not taken', 'The document is no Supplier RO list.'));
    keep('rolist.xml', body);
    return reply(res, 200, result(true, `${list.ros} ROs taken for shop ${list.shopid}`));
  }

  if (req.method === 'POST' && url === '/mmeapi4/upsync_invoices') {
    let invoices;
    try { invoices = JSON.parse(body); } catch (e) { invoices = null; }
    if (!Array.isArray(invoices)) return reply(res, 200, result(false, 'Invoices not taken', 'The body is no JSON array of invoices.'));
    keep('invoices.json', body);
    return reply(res, 200, result(true, `${invoices.length} invoices taken`));
  }

  if (req.method === 'GET' && (m = /^\/mmeapi4\/sync_products\/(\d+)(\/true)?$/.exec(url))) {
    const shop = data[m[1]] || { products: [] };
    const since = m[2] ? null : state.lastdownload[m[1]];
    const products = shop.products.filter(p => !since || p.dateupdated > since);
    state.lastdownload[m[1]] = new Date().toISOString();
    saveState();
    return reply(res, 200, products);
  }

  if (req.method === 'GET' && (m = /^\/mmeapi4\/sync_breakouts\/(\d+)\/true$/.exec(url))) {
    const shop = data[m[1]] || { breakouts: [] };
    return reply(res, 200, shop.breakouts.filter(b => !state.breakoutsdownloaded.includes(`${m[1]}/${b.breakoutid}`)));
  }

  if (req.method === 'POST' && url === '/mmeapi4/upsync_breakouts') {
    let marks;
    try { marks = JSON.parse(body); } catch (e) { marks = null; }
    if (!Array.isArray(marks)) return reply(res, 400, result(false, 'Conversions not marked', 'The body is no JSON array.'));
    for (const b of marks) {
      const key = `${b.shopid}/${b.breakoutid}`;
      if (!state.breakoutsdownloaded.includes(key)) state.breakoutsdownloaded.push(key);
    }
    keep('breakouts.json', body);
    return reply(res, 200, result(true, `${marks.length} conversions marked downloaded`));
  }

  return reply(res, 404, result(false, 'Not found'));
}

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', c => chunks.push(c));
  req.on('end', () => route(req, res, Buffer.concat(chunks).toString('utf8')));
}).listen(port, '127.0.0.1', () => console.log(`server stand-in on http://127.0.0.1:${port}, keeping to ${folder}`));
